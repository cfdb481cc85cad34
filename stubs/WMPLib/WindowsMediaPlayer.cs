/*
 * Stand-in for the Windows Media Player interop (WMPLib), for machines without COM.
 * Holds only the members textplayer uses, in the interop's shapes. It plays a wav silently for
 * the length its header gives and raises PlayStateChange with the real player's state numbers:
 * play raises 3, pause raises 2 and keeps the position, play again resumes, stop raises 1, and
 * when the time runs out it raises 8, then 1.
 */
using System;
using System.IO;
using System.Threading;

namespace WMPLib
{
    public enum WMPPlayState
    {
        wmppsUndefined = 0,
        wmppsStopped = 1,
        wmppsPaused = 2,
        wmppsPlaying = 3,
        wmppsMediaEnded = 8
    }

    public delegate void _WMPOCXEvents_PlayStateChangeEventHandler(int NewState);

    public class IWMPSettings
    {
        public int volume { get; set; } = 50;
    }

    public class IWMPControls
    {
        private readonly WindowsMediaPlayer player;

        internal IWMPControls(WindowsMediaPlayer player)
        {
            this.player = player;
        }

        public void play()
        {
            player.Play();
        }

        public void pause()
        {
            player.Pause();
        }

        public void stop()
        {
            player.Stop();
        }
    }

    public class WindowsMediaPlayer
    {
        private readonly object sync = new object();
        private Timer timer;
        private TimeSpan played;
        private DateTime startedAt;

        public WindowsMediaPlayer()
        {
            controls = new IWMPControls(this);
        }

        public event _WMPOCXEvents_PlayStateChangeEventHandler PlayStateChange;

        public string URL { get; set; }

        public IWMPSettings settings { get; } = new IWMPSettings();

        public IWMPControls controls { get; }

        public WMPPlayState playState { get; private set; }

        internal void Play()
        {
            lock (sync)
            {
                if (playState == WMPPlayState.wmppsPlaying)
                {
                    return;
                }
                TimeSpan rest = WaveLength(URL) - played;
                startedAt = DateTime.Now;
                timer = new Timer(MediaEnded);
                timer.Change(rest < TimeSpan.Zero ? TimeSpan.Zero : rest, Timeout.InfiniteTimeSpan);
                ChangeState(WMPPlayState.wmppsPlaying);
            }
        }

        internal void Pause()
        {
            lock (sync)
            {
                if (playState == WMPPlayState.wmppsPlaying)
                {
                    timer.Dispose();
                    played += DateTime.Now - startedAt;
                    ChangeState(WMPPlayState.wmppsPaused);
                }
            }
        }

        internal void Stop()
        {
            lock (sync)
            {
                if (timer != null)
                {
                    timer.Dispose();
                }
                played = TimeSpan.Zero;
                ChangeState(WMPPlayState.wmppsStopped);
            }
        }

        private void MediaEnded(object state)
        {
            lock (sync)
            {
                // a timer stopped or paused before it ran out is no longer the current one
                if (state != timer || playState != WMPPlayState.wmppsPlaying)
                {
                    return;
                }
                ChangeState(WMPPlayState.wmppsMediaEnded);
                Stop();
            }
        }

        private void ChangeState(WMPPlayState state)
        {
            if (playState != state)
            {
                playState = state;
                PlayStateChange?.Invoke((int)state);
            }
        }

        // the length of the sound in a WAVE file: the size of its data chunk over its byte rate
        private static TimeSpan WaveLength(string file)
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(file)))
            {
                reader.ReadBytes(12);
                int byteRate = 0;
                while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
                {
                    string chunk = new string(reader.ReadChars(4));
                    int size = reader.ReadInt32();
                    if (chunk == "data")
                    {
                        return TimeSpan.FromSeconds((double)size / byteRate);
                    }
                    byte[] body = reader.ReadBytes(size);
                    if (chunk == "fmt ")
                    {
                        byteRate = BitConverter.ToInt32(body, 8);
                    }
                }
                return TimeSpan.Zero;
            }
        }
    }
}
