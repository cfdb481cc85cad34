/*
 * Controls playback on a Windows Media Player instance with a volume from 0 to 100 and passes
 * play-state changes to subscribers of Status. Volume is only stored until replay copies it into
 * the player, and playStateChange hands the player's state as an int to the combined handler kept
 * in h.
 */
using System;
using System.Collections.Generic;


using WMPLib;

namespace jp.seldarix.telledex.Text2Speech
{
    class textplayer
    {
        public string SoundFile;

        private WMPLib.WindowsMediaPlayer player;
        private StatusEventHandler h;

        // 音量を表す変数、１００がMAX
        private int volume = 100;
        public delegate void StatusEventHandler(PlayerStatusEventArgs e);

        /// <summary>
        /// Custom accessors combine and remove handlers in h under a lock, so concurrent subscribe
        /// and unsubscribe calls do not overwrite each other's result.
        /// </summary>
        public event StatusEventHandler Status
        {
            add
            {
                lock (this)
                {
                    h = (StatusEventHandler)
                        Delegate.Combine(h, value);
                }
            }
            remove
            {
                lock (this)
                {
                    h = (StatusEventHandler)
                        Delegate.Remove(h, value);
                }

            }
        }

        public int Volume
        {
            get { return volume; }
            set 
            {
                // Out-of-range values are ignored rather than clamped: setting 150 or -1 keeps the
                // previous volume.
                if (0 <= value && value <= 100)
                {
                    volume = value;
                }
            }
        }

        // ファイルを開いて再生
        public void play(string file)
        {
            SoundFile = file;
            player = new WMPLib.WindowsMediaPlayer();
            player.PlayStateChange += new WMPLib._WMPOCXEvents_PlayStateChangeEventHandler(player_PlayStateChange);
            player.URL = file;
            replay();
        }

        // 再生
        public void replay()
        {
            if (player != null)
            {
                // Volume is applied here on each start, so a change made during playback takes
                // effect on the next replay call.
                player.settings.volume = Volume;
                player.controls.play();
            }
        }

        // 停止
        public void stop()
        {
            if (player != null)
            {
                player.controls.stop();
            }
        }

        // 一時停止
        public void pause()
        {
            if (player != null)
            {
                player.controls.pause();
            }
        }

        #region Function

        // WindowsMediaPlayerのPlayStateChangeイベント
        private void player_PlayStateChange(int NewState)
        {
            playStateChange();
        }

        // 再生状態が変わるとWindowsMediaPlayerのMediaPlayerクラスのPlayStateChangeイベントが呼ばれ，
        // その中からこれを読んでいる。リスナー存在（たぶん）チェックと状態チェック用の表示を外部に送る
        private void playStateChange()
        {
            if (player != null)
            {
                PlayerStatusEventArgs e = new PlayerStatusEventArgs();
                e.Status = (int)player.playState;
                if (h != null) h(e);
            }
        }

        #endregion
    }

    public class PlayerStatusEventArgs : EventArgs
    {
        public int Status;
    }
}
