/*
 * Turns text into speech with either the Open JTalk command-line program or an installed Windows
 * SAPI voice, then plays the result, saves it as WAV or MP3, or does both. Speech and
 * SaveSpeechFile clean the text with textReplace and pass it to the private openjtalk or sapi
 * routine, chosen by Voice.Engine. Both routines are async void, so callers get control back at
 * the first await and learn of progress only through Text2SpeechStatus events. Each engine writes
 * a WAV file into a folder named after the product inside the temp directory. That file is then
 * moved to the save path, converted to MP3, or renamed and handed to a textplayer. StopSpeech,
 * PauseSpeech and rePlay act on the shared tp, cts, synthesizer and cancel fields left by the
 * latest run, so one instance handles one synthesis at a time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using jp.seldarix.telledex.FfmpegController;
using jp.seldarix.telledex.SoxController;
using System.Speech.AudioFormat;
using System.Speech.Synthesis;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;

namespace jp.seldarix.telledex.Text2Speech
{

    /// <summary>
    /// Holds the engine settings and the state of the run in progress. Every outcome, including
    /// failures, is reported through Text2SpeechStatus, not through return values or thrown
    /// exceptions.
    /// </summary>
    public class Text2Speech
    {
        // ステータスの定義
        public const int STATUS_TTS_START = 1;      // 音声合成・保存を開始した
        public const int STATUS_TTS_END = 2;        // 音声合成・保存が終わった
        public const int STATUS_TTS_STOP = 3;       // 音声合成を中断した
        public const int STATUS_TTS_PAUSE = 4;      // 再生を一時中断した
        public const int STATUS_TTS_FILESAVED = 5;  // 音声ファイルを保存した
        public const int STATUS_PLAYING = 11;       // 再生開始した 
        public const int STATUS_PLAY_END = 12;      // 再生終了
        public const int STATUS_ERROR = 0;          // 予期せぬエラー

        /// <summary>
        /// Player for the most recent playback. Each new playback replaces it, so PauseSpeech,
        /// rePlay and StopSpeech only reach the latest one.
        /// </summary>
        private textplayer tp;

        /// <summary>
        /// Open JTalk process last started by exeOpenJTalk. It is released with Close once the
        /// process has exited.
        /// </summary>
        private System.Diagnostics.Process process_exeOpenJTalk;
        /// <summary>
        /// Assigned by exeSapi on a worker thread and disposed there after Speak. StopSpeech also
        /// disposes it if it is still referenced.
        /// </summary>
        private SpeechSynthesizer synthesizer;
        /// <summary>
        /// Set by StopSpeech and reset at the start of each Speech or SaveSpeechFile. openjtalk
        /// reads it after each awaited synthesis step, so it can return before raising
        /// STATUS_TTS_END.
        /// </summary>
        private bool cancel;
        /// <summary>
        /// Applied only to the player. exeSapi always synthesizes at SAPI volume 100.
        /// </summary>
        private int volume = 100;
        /// <summary>
        /// 1.0 is normal speed. It is passed to Open JTalk as its -r value and converted to a SAPI
        /// Rate in exeSapi.
        /// </summary>
        private double speed = 1.0;
        private Voice voice;
        /// <summary>
        /// Created anew for each run. Cancelling it kills a running Open JTalk process through the
        /// registration in exeOpenJTalk.
        /// </summary>
        private CancellationTokenSource cts;

        // Statuseイベントを発生させるためのデリゲート
        public delegate void Text2SpeechStatusEventHandler(Text2SpeechStatusEventArgs e);

        // Statuseイベントの定義
        public event Text2SpeechStatusEventHandler Text2SpeechStatus;

        /// <summary>
        /// ボリュームの有効値 [0~100]
        /// </summary>
        public int Volume
        {
            get { return volume; }
            set
            {
                // Values outside 0 to 100 are ignored without notice, so Volume = 120 keeps the
                // previous value.
                if (0 <= value && value <= 100)
                {
                    volume = value;
                }
            }
        }
        /// <summary>
        /// 再生速度の有効値 [0.1-9.9]
        /// </summary>
        public double Speed
        {
            get { return speed; }
            set
            {
                // Out-of-range values are dropped the same way; for example, Speed = 10.0 keeps
                // the old speed.
                if (0.1 <= value && value <= 9.9)
                {
                    speed = value;
                }
            }
        }

        /// <summary>
        /// Speech stores the voice it is given here; SaveSpeechFile leaves it as it was.
        /// </summary>
        public Voice Voice { get => voice; set => voice = value; }

        /// <summary>
        /// テキストを音声にして再生
        /// </summary>
        /// <param name="text">テキスト</param>
        public void Speech(string text, Voice voice)
        {
            // Resets only the per-run flags. The previous tp and cts stay in place until the new
            // run replaces them.
            cancel = false;
            process_exeOpenJTalk = null;
            synthesizer = null;
            this.Voice = voice;
            try
            {
                // Reading replacements and word removals are applied before either engine sees the
                // text.
                string _text =  textReplace(text);

                // Only the engine strings "openjtalk" and "sapi" are handled. Any other value does
                // nothing and raises no status event.
                if (voice.Engine.Equals("openjtalk"))
                {
                    // The speed field is passed rather than a parameter, so callers set Speed
                    // beforehand. openjtalk returns at its first await, so this call ends before
                    // synthesis does, and later failures are handled inside openjtalk.
                    openjtalk(_text, voice.Name, speed);
                }else if (voice.Engine.Equals("sapi"))
                {
                    sapi(_text, voice.Name, speed);
                }

            }
            catch (Exception e)
            {
                // Reached only for failures before the engine routine hands off, such as a null
                // voice or Engine, or an exception thrown in textReplace.
                this.Text2SpeechStatus(new Text2SpeechStatusEventArgs(STATUS_ERROR));
                if (e.Source != null)
                    Console.WriteLine("Exception source: {0}", e.Source + " > Speech : " + e.Message);
            }
        }

        /// <summary>
        /// テキストを音声に変換をして音声ファイルに保存
        /// </summary>
        /// <param name="text">テキスト</param>
        /// <param name="fileName">保存先</param>
        public void SaveSpeechFile(string text, Voice voice, string fileName)
        {
            cancel = false;
            process_exeOpenJTalk = null;
            synthesizer = null;
            try
            {
                string _text = textReplace(text);
                if (voice.Engine.Equals("openjtalk"))
                {
                    // autoPlay is false and a target path is given, so the engine only saves. It
                    // converts to MP3 when fileName ends in .mp3 and moves the WAV file otherwise.
                    openjtalk(_text, voice.Name, speed, false, fileName);
                }
                else if (voice.Engine.Equals("sapi"))
                {
                    sapi(_text, voice.Name, speed, false, fileName);
                }
            }
            catch (Exception e)
            {
                this.Text2SpeechStatus(new Text2SpeechStatusEventArgs(STATUS_ERROR));
                if (e.Source != null)
                    Console.WriteLine("Exception source: {0}", e.Source + " > saveSpeechFile : " + e.Message);
            }
        }

        public Dictionary<string,Voice> GetVoiceList()
        {
            Dictionary<string, Voice> voices_openjtalk = this.getOpenjtalkVoices();
            Dictionary<string, Voice> voices_sapi = this.getSapiVoices();
            
            // Keys carry an "openjtalk_" or "sapi_" prefix, so entries from the two sources cannot
            // collide in ToDictionary. The values are the Voice objects to pass to Speech or
            // SaveSpeechFile.
            return voices_openjtalk.Concat(voices_sapi).ToDictionary(x => x.Key,x=>x.Value);
        }

        /// <summary>
        /// 音声合成・再生を停止
        /// </summary>
        public void StopSpeech()
        {
            // Set first so that openjtalk, resuming after its process is killed, sees it and skips
            // STATUS_TTS_END and playback.
            cancel = true;
            try
            {
                if (tp != null)
                {
                    this.tp.stop();
                }

                if (this.cts != null)
                {
                    // Triggers the Kill registration in exeOpenJTalk if a process is being waited
                    // on.
                    this.cts.Cancel();
                }

                if (synthesizer != null)
                {
                    this.synthesizer.Dispose();
                }

                // Raised even when nothing was running.
                this.Text2SpeechStatus(new Text2SpeechStatusEventArgs(STATUS_TTS_STOP));


            }
            catch (Exception e)
            {
                this.Text2SpeechStatus(new Text2SpeechStatusEventArgs(STATUS_ERROR));
                if (e.Source != null)
                    Console.WriteLine("Exception source: {0}", e.Source + " > StopSpeech : " + e.Message + "\n" + e.ToString());
            }
        }

        public void PauseSpeech()
        {
            // Has no effect before the first playback. The player's paused state comes back
            // through textplayer_status as STATUS_TTS_PAUSE.
            if (tp != null)
            {
                this.tp.pause();
            }
        }

        public void rePlay()
        {
            // Resumes only the latest player; an earlier player that was replaced cannot be
            // reached.
            if (tp != null)
            {
                this.tp.replay();
            }
        }


        public void SettingWindow()
        {
            // ShowDialog is modal, so this returns only after the settings window is closed.
            SettingWindow w = new SettingWindow();
            w.ShowDialog();
        }

        /// <summary>
        /// Returns the chosen path, or an empty string when cancelled. The extension of that path
        /// later decides between MP3 conversion and a plain WAV move.
        /// </summary>
        public string FileSaveWindow()
        {
            SaveFileDialog dialog = new SaveFileDialog();

            dialog.FileName = "textalk.mp3";
            // The Personal special folder is the user's Documents folder.
            dialog.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\";
            dialog.Filter = "MP3ファイル(*.mp3)|*.mp3|WAVファイル(*.wav)|*.wav";
            dialog.Title = "音声ファイルの保存先を指定してください";
            dialog.RestoreDirectory = true;

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                return dialog.FileName;
            }
            else
            {
                return "";
            }
        }

        // OpenJTalk
        private async void openjtalk(string text, string voice="", double speed = 0.8, bool autoPlay = true, string path_soundFile = "", string path_text="", string path_openjtalk="") {
            // The executable, dictionary and voice paths are resolved against the current working
            // directory, not the program's location. That directory must therefore contain an
            // openjtalk folder with bin, dic and voice inside.
            string curDir = Directory.GetCurrentDirectory();
            string path_temp = Path.GetTempPath();
            // All intermediate files use fixed names in this one folder, so each run overwrites
            // the text and WAV files of the previous one.
            string path_tempDir = path_temp + @"\" + System.Windows.Forms.Application.ProductName;
            string path_temp_openjtalk_mergeWav = path_tempDir + @"\openjtalk.wav";
            string option = "";

            if (path_openjtalk.Equals(string.Empty))
            {
                path_openjtalk = curDir + @"\openjtalk";
            }
            if (path_text.Equals(string.Empty))
            {
                path_text = path_tempDir + @"\textalk_text.txt";
            }

            // Created before any text file is written; CreateDirectory does nothing if the folder
            // already exists.
            Directory.CreateDirectory(path_tempDir);

            // Base command line with speed, dictionary folder and log file. The voice-specific
            // options and the model path are appended below, and the output WAV path is added last
            // for each run.
            option = " -z 0 -r " + speed.ToString() + " -x \"" + curDir + @"\openjtalk\dic"+"\" -ot \"openjtalk.log\"";

            //OpenJTalk オプション 音声合成モード
            switch (voice)
            {
                case "nitech_jp_atr503_m001":
                    voice = path_openjtalk + @"\voice\nitech_jp_atr503_m001.htsvoice";
                    option += " -s 48000 -p 240 -a 0.55 -jm 1.8 -jf 0.7";
                    break;
                case "mei_normal":
                    voice = path_openjtalk + @"\voice\mei\mei_normal.htsvoice";
                    option += " -s 48000 -p 240 -a 0.55 -jm 1.2 -jf 0.5";
                    break;
                case "mei_angry":
                    voice = path_openjtalk + @"\voice\mei\mei_angry.htsvoice";
                    option += " -s 48000 -p 240 -a 0.55 -jm 1.5 -jf 0.5";
                    break;
                case "mei_bashful":
                    voice = path_openjtalk + @"\voice\mei\mei_bashful.htsvoice";
                    option += " -s 48000 -p 240 -a 0.55 -jm 1.2 -jf 0.5";
                    break;
                case "mei_happy":
                    voice = path_openjtalk + @"\voice\mei\mei_happy.htsvoice";
                    option += " -s 48000 -p 240 -a 0.55 -jm 1.6 -jf 0.5";
                    break;
                case "mei_sad":
                    voice = path_openjtalk + @"\voice\mei\mei_sad.htsvoice";
                    option += " -s 48000 -p 240 -a 0.55 -jm 1.0 -jf 0.5 ";
                    break;
                default:
                    voice = path_openjtalk + @"\voice\mei\mei_normal.htsvoice";
                    option += " -s 48000 -p 240 -a 0.55 -jm 1.2 -jf 0.5";
                    break;
            }
            // The model path is quoted because it may contain spaces.
            option = option + " -m \"" + voice + "\"";

            try
            {
                //"＋"は改行に変わるのでストップ
                string _text =  text.Replace(Environment.NewLine, "。");
                // A single pass collapses each doubled mark. For example, "はい。\r\nいいえ" becomes
                // "はい。。いいえ" and then "はい。いいえ".
                _text = _text.Replace("。。", "。");
                //500文字以上を分割して複数の音声ファイル
                bool bFileDivition = false;
                int fileDivitionNumber = 0;
                // Texts over 500 characters are cut into 300-character pieces. 650 characters give
                // 3 pieces of 300, 300 and 50, written as textalk_text1.txt to textalk_text3.txt
                // beside path_text. Cuts fall by count, so one may land mid-sentence.
                if (_text.Length > 500)
                {
                    bFileDivition = true;
                    List<string> list_texts = this.substringAtCount(_text, 300);
                    foreach (string divideStr in list_texts)
                    {
                        fileDivitionNumber++;
                        string tempFile = Path.GetDirectoryName(path_text) + @"\" + Path.GetFileNameWithoutExtension(path_text) + fileDivitionNumber + ".txt";
                        // Written in Shift_JIS, overwriting any earlier file with the same name.
                        StreamWriter sw = new StreamWriter(tempFile, false, Encoding.GetEncoding("shift_jis"));
                        sw.Write(divideStr);
                        sw.Close();
                    }
                }
                else {
                    StreamWriter sw = new StreamWriter(path_text, false, Encoding.GetEncoding("shift_jis"));
                    sw.Write(_text);
                    sw.Close();
                }

                // Checked before START is raised, so a missing executable produces only
                // STATUS_ERROR and a message box.
                if (File.Exists(path_openjtalk + @"\bin\open_jtalk.exe"))
                {
                    // A fresh token source, so a StopSpeech from an earlier run cannot cancel this
                    // one.
                    this.cts = new CancellationTokenSource();
                    this.Text2SpeechStatus(new Text2SpeechStatusEventArgs(STATUS_TTS_START));

                    //ファイル分割のテキストを変換
                    if (bFileDivition)
                    {
                        List<string> list_merge = new List<string>();
                        string option_file = option;

                        // Pieces are synthesized one after another, numbered from 1 to match the
                        // file names written above. Each output openjtalkN.wav is recorded in that
                        // order for merging.
                        for (int i = 1; i <= fileDivitionNumber; i++)
                        {
                            option_file = option;
                            string path_filedevition_text = Path.GetDirectoryName(path_text) + @"\" + Path.GetFileNameWithoutExtension(path_text) + i + ".txt";
                            string path_filedevition_wav = Path.GetDirectoryName(path_temp_openjtalk_mergeWav) + @"\" + Path.GetFileNameWithoutExtension(path_temp_openjtalk_mergeWav) + i + ".wav";
                            list_merge.Add(path_filedevition_wav);
                            option_file = option_file + " -ow \"" + path_filedevition_wav + "\"";
                            await exeOpenJTalkAsync(path_filedevition_text, option_file, path_openjtalk + @"\bin\open_jtalk.exe", cts.Token);
                            // Stopping during any piece returns at once. This leaves the piece
                            // files in place and skips merging, END and playback.
                            if (cancel) return;

                        }

                        SoxController.SoxController sox = new SoxController.SoxController();
                        // Joins the piece WAV files, in list order, into the single merge file
                        // that the save and play steps below expect.
                        await sox.combainWav(list_merge, path_temp_openjtalk_mergeWav);

                        foreach (String file in list_merge)
                        {
                            if (File.Exists(file))
                            {
                                // Not awaited, so deletion runs in the background while the method
                                // continues.
                                DeleteFileAsync(file);
                            }
                        }
                    }
                    else
                    {

                        option = option + " -ow \"" + path_temp_openjtalk_mergeWav + "\"";
                        await exeOpenJTalkAsync(path_text, option, path_openjtalk + @"\bin\open_jtalk.exe", cts.Token);
                        if (cancel) return;
                    }

                    // Raised once synthesis is complete, before any saving or playback.
                    this.Text2SpeechStatus(new Text2SpeechStatusEventArgs(STATUS_TTS_END));

                    if (!path_soundFile.Equals(string.Empty))
                    {
                        // The extension check ignores case, so ".MP3" also converts. Every other
                        // extension receives the WAV file itself.
                        if (Path.GetExtension(path_soundFile).Equals(".mp3", StringComparison.OrdinalIgnoreCase))
                        {
                            FfmpegController.FfmpegController ffectl = new FfmpegController.FfmpegController();
                            // Awaited, so the temporary WAV file is deleted only after conversion
                            // has finished.
                            await ffectl.toMP3(path_temp_openjtalk_mergeWav, path_soundFile, "44100", "128", "1");
                            if (File.Exists(path_temp_openjtalk_mergeWav))
                            {
                                DeleteFileAsync(path_temp_openjtalk_mergeWav);
                            }
                        }
                        else
                        {
                            if (File.Exists(path_temp_openjtalk_mergeWav))
                            {
                                if (File.Exists(path_soundFile))
                                {
                                    // File.Move throws if the target exists, so an existing file
                                    // at the chosen path is deleted first.
                                    File.Delete(path_soundFile);
                                }
                                File.Move(path_temp_openjtalk_mergeWav, path_soundFile);
                            }
                        }
                        this.Text2SpeechStatus(new Text2SpeechStatusEventArgs(STATUS_TTS_FILESAVED));
                    }

                    // Checks cancel again because StopSpeech may have run during the save steps.
                    if (autoPlay && !cancel)
                    {

                        //再生の音声コントローラ
                        tp = new textplayer();
                        // Player states come back through textplayer_status, which turns them into
                        // status events and deletes the played file once playback stops.
                        tp.Status += new textplayer.StatusEventHandler(textplayer_status);
                        //再生ファイルは一時的なファイルにリネームする
                        Random ran = new Random();
                        int ranNum = ran.Next(99);
                        // Moving the result to a timestamped name with a random suffix from 0 to
                        // 98 frees openjtalk.wav for the next run while this file plays.
                        string path_play_file = path_tempDir+@"\openjtalk_playing_"+DateTime.Now.ToString("yyyyMMddHHmmss")+"_"+ ranNum+".wav";
                        try
                        {
                            File.Move(path_temp_openjtalk_mergeWav, path_play_file);
                        }
                        finally {
                            tp.Volume = this.volume;
                            tp.play(path_play_file);
                        }
                    }

                }
                else {
                    this.Text2SpeechStatus(new Text2SpeechStatusEventArgs(STATUS_ERROR));
                    System.Windows.Forms.MessageBox.Show("Open JTalkが見つかりませんでした");

                }
            }
            catch (Exception e)
            {
                // Failures from every step above end here, including those after an await. Since
                // the method is async void, this is the only place they are seen.
                this.Text2SpeechStatus(new Text2SpeechStatusEventArgs(STATUS_ERROR));
                if (e.Source != null)
                    Console.WriteLine("Exception source: {0}", e.Source + " > openjtalk : " + e.Message + "\n" + e.ToString());
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread through exeOpenJTalkAsync and blocks that thread until the
        /// process exits.
        /// </summary>
        private void exeOpenJTalk(string path_text, string option, string path_exeopenjtalk, CancellationToken cancelToken)
        {
            // If either file is missing, STATUS_ERROR is raised and a message box is shown from
            // this worker thread. No exception is thrown.
            if (File.Exists(path_exeopenjtalk) && File.Exists(path_text))
            {
                this.process_exeOpenJTalk = new System.Diagnostics.Process();
                this.process_exeOpenJTalk.StartInfo.CreateNoWindow = true; // コンソールウィンドウを開かない
                this.process_exeOpenJTalk.StartInfo.UseShellExecute = false; // シェル機能を使用しない
                this.process_exeOpenJTalk.StartInfo.RedirectStandardOutput = true; // 標準出力をリダイレクト
                this.process_exeOpenJTalk.StartInfo.RedirectStandardInput = false; // 標準入力をリダイレクト
                this.process_exeOpenJTalk.StartInfo.FileName = path_exeopenjtalk; // 実行ファイル名
                // The text file path goes last, quoted, after all options.
                this.process_exeOpenJTalk.StartInfo.Arguments = option + " \"" + path_text + "\"";
                this.process_exeOpenJTalk.Start();    //起動
                // Registering Kill links StopSpeech to the process. Disposing the registration
                // after the wait keeps a later Cancel from calling Kill on a process that has
                // already exited.
                using (cancelToken.Register(this.process_exeOpenJTalk.Kill))    // 停止されたら終了させる
                {
                    this.process_exeOpenJTalk.WaitForExit();    // プロセス終了まで待つ
                }
                this.process_exeOpenJTalk.Close();      // プロセスを閉じる
                
            }else
            {
                this.Text2SpeechStatus(new Text2SpeechStatusEventArgs(STATUS_ERROR));
                System.Windows.Forms.MessageBox.Show("Open JTalkが見つかりませんでした");
            }
        }

        /// <summary>
        /// Runs exeOpenJTalk on the thread pool so openjtalk can await it. The token is passed
        /// through to the registration and is not checked before the process starts.
        /// </summary>
        public Task exeOpenJTalkAsync(string path_text, string option, string path_exeopenjtalk, CancellationToken cancelToken)
        {
            return Task.Run(() =>
            {
                exeOpenJTalk(path_text, option, path_exeopenjtalk, cancelToken);
            });
        }


        // SAPI
        private async void sapi(string text, string voicename, double speed = 0.8, bool autoPlay = true, string path_soundFile = "")
        {
            // The voice is checked before anything else. A missing voice yields STATUS_ERROR and a
            // dialog, with no STATUS_TTS_START.
            if (!this.chkSapiVoice(voicename))
            {
                this.Text2SpeechStatus(new Text2SpeechStatusEventArgs(STATUS_ERROR));
                System.Windows.Forms.MessageBox.Show("選択されたボイスが見つかりませんでした", "エラー", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }else { 
            //SAPIの音声を元ににする
            try
            {
                string path_temp = Path.GetTempPath();
                string path_tempDir = path_temp + @"\" + System.Windows.Forms.Application.ProductName;
                // Fixed temp name. exeSapi, not this method, creates the folder.
                string path_temp_sapi = path_tempDir + @"\sapi.wav";

                this.Text2SpeechStatus(new Text2SpeechStatusEventArgs(STATUS_TTS_START));
                this.cts = new CancellationTokenSource();
                // Synthesis runs on the thread pool. If exeSapi fails, it raises STATUS_ERROR
                // itself and rethrows, so the catch below raises a second STATUS_ERROR.
                await exeSapiAsync(text, voicename, this.cts.Token, speed, path_temp_sapi);
                this.Text2SpeechStatus(new Text2SpeechStatusEventArgs(STATUS_TTS_END));

                // Follows the same save rule as openjtalk: .mp3 in any case converts, and anything
                // else moves the WAV file into place, first deleting an existing target.
                if (!path_soundFile.Equals(string.Empty))
                {
                    if (Path.GetExtension(path_soundFile).Equals(".mp3", StringComparison.OrdinalIgnoreCase))
                    {
                        FfmpegController.FfmpegController ffectl = new FfmpegController.FfmpegController();
                        await ffectl.toMP3(path_temp_sapi, path_soundFile, "44100", "128", "1");
                    }
                    else if (File.Exists(path_temp_sapi))
                    {
                        if (File.Exists(path_soundFile))
                        {
                            File.Delete(path_soundFile);
                        }
                        File.Move(path_temp_sapi, path_soundFile);
                    }
                    this.Text2SpeechStatus(new Text2SpeechStatusEventArgs(STATUS_TTS_FILESAVED));
                }


                // Playback needs the temp WAV file to still be there; a plain WAV save has already
                // moved it away.
                if (autoPlay && File.Exists(path_temp_sapi))
                {
                    tp = new textplayer();
                    tp.Status += new textplayer.StatusEventHandler(textplayer_status);
                    //再生ファイルは一時的なファイルにリネームする
                    Random ran = new Random();
                    int ranNum = ran.Next(99);
                    // Same renaming scheme as openjtalk, with a sapi_playing_ prefix, which frees
                    // sapi.wav for the next run.
                    string path_play_file = path_tempDir + @"\sapi_playing_" + DateTime.Now.ToString("yyyyMMddHHmmss") + "_" + ranNum + ".wav";
                    try
                    {
                        File.Move(path_temp_sapi, path_play_file);
                    }
                    finally {
                        tp.Volume = this.volume;
                        tp.play(path_play_file);
                    }
                }

            }
            catch (Exception e)
            {
                this.Text2SpeechStatus(new Text2SpeechStatusEventArgs(STATUS_ERROR));
                if (e.Source != null)
                    Console.WriteLine("Exception source: {0}", e.Source + " > sapi : " + e.Message + "\n" + e.ToString());
            }
        }
        }

        /// <summary>
        /// Blocking SAPI synthesis into a WAV file, run on a thread-pool thread through
        /// exeSapiAsync.
        /// </summary>
        public void exeSapi(string text, string voicename, CancellationToken cancelToken, double speed=0.8, string path_soundFile="")
        {
            try
            {
                string path_temp = Path.GetTempPath();
                string path_tempDir = path_temp + @"\" + System.Windows.Forms.Application.ProductName;
                if (path_soundFile.Equals(string.Empty)) { 
                    path_soundFile = path_tempDir + @"sapi.wav";
                }

                Directory.CreateDirectory(path_tempDir);

                synthesizer = new SpeechSynthesizer();
                // SelectVoice needs an exact installed voice name and throws for an unknown one;
                // sapi checks the name with chkSapiVoice beforehand.
                synthesizer.SelectVoice(voicename);
                synthesizer.Volume = 100;
                // Maps the speed factor to a SAPI Rate as (speed − 1) × 10, then rounds. Examples:
                // 1.0 gives 0, 1.5 gives 5, 0.8 gives −2 and 0.1 gives −9. Anything above 2.0 is
                // capped, so 3.0 gives 20, which becomes 10.
                double speedToSapi = (1.0-speed)*-10;
                if (speedToSapi >= 10)
                {
                    speedToSapi = 10;
                }
                int speedInt = (int)Math.Round(speedToSapi);

                synthesizer.Rate = speedInt;
                // The output is 32 kHz, 16-bit mono WAV. Speak blocks until the whole text has
                // been written.
                synthesizer.SetOutputToWaveFile(path_soundFile, new SpeechAudioFormatInfo(32000, AudioBitsPerSample.Sixteen, AudioChannel.Mono));
                synthesizer.Speak(text);
                synthesizer.Dispose();

            }
            catch (Exception e)
            {
                this.Text2SpeechStatus(new Text2SpeechStatusEventArgs(STATUS_ERROR));
                if (e.Source != null)
                    Console.WriteLine("Exception source: {0}", e.Source + " > exeSapi : " + e.Message + "\n" + e.ToString());
                // Rethrows after reporting, so the awaiting sapi skips saving and playback.
                throw;
            }
        }

        public Task exeSapiAsync(string text, string voicename, CancellationToken cancelToken, double speed = 0.8, string path_soundFile = "")
        {
            // Thread-pool wrapper so sapi can await synthesis without blocking its caller.
            return Task.Run(() =>
            {
                exeSapi(text, voicename, cancelToken, speed, path_soundFile);
            });
        }

    /// <summary>
    /// SAPI音声の存在チェック
    /// </summary>
    /// <param name="voicename"></param>
    bool chkSapiVoice(string voicename)
    {
        // Compares against installed voice names with an exact, case-sensitive match. The list is
        // read before the synthesizer is disposed.
        SpeechSynthesizer synthesizer = new SpeechSynthesizer();

        ReadOnlyCollection<InstalledVoice> voices = synthesizer.GetInstalledVoices();
        synthesizer.Dispose();
        foreach (InstalledVoice voice in voices)
        {
            if (voice.VoiceInfo.Name.Equals(voicename))
            {
                return true;
            }
        }
        return false;
    }


    /// <summary>
    /// Lists voice files in the voice folder and in each direct subfolder, one level deep. Keys are
    /// "openjtalk_" plus the file name without extension, so same-named files in two folders make
    /// Add throw ArgumentException.
    /// </summary>
    Dictionary<string,Voice> getOpenjtalkVoices(string path_openjtalk_voice = "")
        {
            string curDir = Directory.GetCurrentDirectory();
            if (path_openjtalk_voice.Equals(string.Empty))
            {
                path_openjtalk_voice = curDir + @"\openjtalk\voice";
                
            }

            Dictionary<string, Voice> voices = new Dictionary<string, Voice>();

            // Directory.GetFiles throws if the voice folder does not exist, and GetVoiceList then
            // fails with it.
            string[] files = Directory.GetFiles(path_openjtalk_voice, "*.htsvoice");

            foreach (string filename in files)
            {
                voices.Add("openjtalk_" + Path.GetFileNameWithoutExtension(filename), new Voice("openjtalk", Path.GetFileNameWithoutExtension(filename)));
            }


            string[] dirs = Directory.GetDirectories(path_openjtalk_voice);
            foreach (string dir in dirs)
            {
                string[] _files = Directory.GetFiles(dir, "*.htsvoice");
                foreach (string filename in _files)
                {
                    voices.Add("openjtalk_" + Path.GetFileNameWithoutExtension(filename), new Voice("openjtalk", Path.GetFileNameWithoutExtension(filename)));
                }
            }

            return voices;
        }


    /// <summary>
    /// Keys are "sapi_" plus the installed voice name. That is the same name chkSapiVoice and
    /// SelectVoice expect.
    /// </summary>
    private Dictionary<string,Voice> getSapiVoices()
    {
        SpeechSynthesizer synthesizer = new SpeechSynthesizer();

        ReadOnlyCollection<InstalledVoice> voices = synthesizer.GetInstalledVoices();
        synthesizer.Dispose();
        Dictionary<string, Voice> _voices = new Dictionary<string, Voice>();
        foreach (InstalledVoice voice in voices)
        {
                _voices.Add("sapi_" + voice.VoiceInfo.Name, new Voice("sapi", voice.VoiceInfo.Name));
        }
        return _voices;
    }

    //テキストプレイヤーのステータスを受け取る
    private void textplayer_status(PlayerStatusEventArgs e)
    {

        // Only the stopped, paused and playing states produce events; all other player states are
        // ignored.
        if (e != null)
        {
            try
            {
                switch (e.Status)
                {
                    case (int)WMPLib.WMPPlayState.wmppsStopped: // 再生終了
                            //一時的に作った再生用のファイルを削除する
                            this.DeleteFileAsync(this.tp.SoundFile);
                            this.Text2SpeechStatus(new Text2SpeechStatusEventArgs(STATUS_PLAY_END));
                        break;
                    case (int)WMPLib.WMPPlayState.wmppsPaused: // 一時停止
                            this.Text2SpeechStatus(new Text2SpeechStatusEventArgs(STATUS_TTS_PAUSE));
                        break;
                    case (int)WMPLib.WMPPlayState.wmppsPlaying: // 再生中
                            this.Text2SpeechStatus(new Text2SpeechStatusEventArgs(STATUS_PLAYING));
                        break;


                }
            }
            catch (Exception ex)
            {
                this.Text2SpeechStatus(new Text2SpeechStatusEventArgs(STATUS_ERROR));
                if (ex.Source != null)
                    Console.WriteLine("Exception source: {0}", ex.Source + " > textplayer_status : " + ex.Message+"\n"+ex.ToString());
            }
        }
    }
        //テキストのサニタイズ
    string textReplace(string text) {
        // Reading replacements run first, each over the whole text in list order, so later entries
        // see the output of earlier ones. Removals then run on that result, so a word produced by
        // a reading is also removed if it appears in the removal list.
        StringBuilder stb = new StringBuilder(text);
            //ヨミガナの変換
        YomiganaCollection yomigana_collection = new YomiganaCollection();
        foreach (Yomigana yomi in yomigana_collection.YomiganaList)
        {
            stb.Replace(yomi.Before,yomi.After);
        }

        //カットワードの変換（実質は削除）トンチの処理
        YomitobashiCollection yomitobashi_collection = new YomitobashiCollection();
        foreach (Yomitobashi yomi in yomitobashi_collection.YomitobashiList)
        {
            // Replacing with an empty string deletes every occurrence of the word.
            stb.Replace(yomi.Word, "");
        }


        return stb.ToString();

    }

    //一時的な音声ファイルを削除する
    static void DeleteFile(string stFilePath)
    {

        // FileInfo オブジェクトを作成する
        System.IO.FileInfo fi = new System.IO.FileInfo(stFilePath);
        // ファイルが存在する場合は動作する
        if (fi.Exists)
        {
            // FileInfo.Delete fails on read-only files, so the attribute is cleared first.
            if ((fi.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                // 読み取り専用属性を削除する
                fi.Attributes = FileAttributes.Normal;
            }

            // ファイルを削除する
            fi.Delete();
        }
    }
    /// <summary>
    /// Runs DeleteFile on the thread pool; callers in this class do not await it.
    /// </summary>
    private Task DeleteFileAsync(string stFilePath)
    {
        return Task.Run(() =>
        {
            DeleteFile(stFilePath);
        });
    }


    //文字列を分割する関数
    private List<string> substringAtCount(string source, int count)
    {
        // Cuts the text into pieces of count characters, with the last piece holding the
        // remainder. For example, 600 characters at 300 give 2 full pieces, and an empty string
        // gives an empty list.
        List<string> splittedStrings = new List<string>();
        int sourceLength = source.Length;

        // divideTimes is the number of pieces, rounded up so a final partial piece is included.
        var divideTimes = (int)Math.Ceiling(sourceLength / (double)count);

        for (int offset = 0; offset < divideTimes; offset++)
        {
            var skip = count * offset;

            if (skip >= sourceLength)
            {
                break;
            }
            else if (skip + count > sourceLength)
            {
                // The last, shorter piece takes everything from skip to the end.
                splittedStrings.Add(source.Substring(skip));
            }
            else
            {
                splittedStrings.Add(source.Substring(skip, count));
            }
        }

        return splittedStrings;
    }


}
}
