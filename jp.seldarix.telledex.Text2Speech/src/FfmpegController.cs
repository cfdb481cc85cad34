using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace jp.seldarix.telledex.FfmpegController
{
    public class FfmpegController
    {
        /// <summary>
        /// wavファイルをmp3ファイルに変換する
        /// </summary>
        /// <param name="wav">変換元のwavファイル</param>
        /// <param name="mp3">保存先</param>
        /// <param name="samplingRate">サンプリングレート (Hz)</param>
        /// <param name="bitRate">ビットレート (kbps)</param>
        /// <param name="channel">チャンネル数</param>
        public Task toMP3(string wav, string mp3, string samplingRate, string bitRate, string channel)
        {
            string option = "-y -i \"" + wav + "\" -ar " + samplingRate + " -b:a " + bitRate + "k -ac " + channel + " \"" + mp3 + "\"";
            return Task.Run(() =>
            {
                // コンソールウィンドウを開かず、シェル機能を使用しない
                ProcessStartInfo info = new ProcessStartInfo(Directory.GetCurrentDirectory() + @"\ffmpeg\ffmpeg.exe", option) { CreateNoWindow = true, UseShellExecute = false };
                using (Process process = Process.Start(info))
                {
                    process.WaitForExit(); // プロセス終了まで待つ
                }
            });
        }
    }
}
