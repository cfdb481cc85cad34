using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using jp.seldarix.telledex.Text2Speech;

namespace jp.seldarix.telledex.Text2SpeechExample
{
    using Text2Speech = global::jp.seldarix.telledex.Text2Speech.Text2Speech;

    /// <summary>
    /// Text2SpeechExample &lt;text file&gt; [&lt;output .wav or .mp3&gt;] [&lt;voice key&gt;]
    /// カレントディレクトリに openjtalk\, sox\, ffmpeg\ のあるフォルダで実行する
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: Text2SpeechExample <text file> [<output .wav or .mp3>] [<voice key>]");
                return 2;
            }
            string output = args.Length > 1 ? args[1] : "";
            string voiceKey = args.Length > 2 ? args[2] : "openjtalk_mei_normal";

            Text2Speech tts = new Text2Speech();
            Dictionary<string, Voice> voices = tts.GetVoiceList();
            foreach (KeyValuePair<string, Voice> voice in voices)
            {
                Console.WriteLine(voice.Key + "\t" + voice.Value.DispName);
            }

            // 保存なら保存したとき、再生なら再生が終わったとき、またはエラーで終わる
            int last = output.Equals("") ? Text2Speech.STATUS_PLAY_END : Text2Speech.STATUS_TTS_FILESAVED;
            int status = -1;
            ManualResetEvent done = new ManualResetEvent(false);
            tts.Text2SpeechStatus += e =>
            {
                Console.WriteLine("status: " + e.Status);
                if (e.Status == last || e.Status == Text2Speech.STATUS_ERROR)
                {
                    status = e.Status;
                    done.Set();
                }
            };

            string text = File.ReadAllText(args[0]);
            if (output.Equals(""))
            {
                tts.Speech(text, voices[voiceKey]);
            }
            else
            {
                tts.SaveSpeechFile(text, voices[voiceKey], output);
            }
            done.WaitOne();
            return status == Text2Speech.STATUS_ERROR ? 1 : 0;
        }
    }
}
