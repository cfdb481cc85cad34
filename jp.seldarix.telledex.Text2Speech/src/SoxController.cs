using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace jp.seldarix.telledex.SoxController
{
    public class SoxController
    {
        /// <summary>
        /// wavファイルを順に繋げて一つのwavファイルにする
        /// </summary>
        /// <param name="wavs">繋げるwavファイル</param>
        /// <param name="output">保存先</param>
        public Task combainWav(List<string> wavs, string output)
        {
            string option = string.Join(" ", wavs.Select(wav => "\"" + wav + "\"")) + " \"" + output + "\"";
            return Task.Run(() =>
            {
                // コンソールウィンドウを開かず、シェル機能を使用しない
                ProcessStartInfo info = new ProcessStartInfo(Directory.GetCurrentDirectory() + @"\sox\sox.exe", option) { CreateNoWindow = true, UseShellExecute = false };
                using (Process process = Process.Start(info))
                {
                    process.WaitForExit(); // プロセス終了まで待つ
                }
            });
        }
    }
}
