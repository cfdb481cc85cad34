using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using jp.seldarix.telledex.Text2Speech;
using Xunit;

// every test plays through the same temporary folder and trace file
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace jp.seldarix.telledex.Tests
{
    using Text2Speech = global::jp.seldarix.telledex.Text2Speech.Text2Speech;

    public class Text2SpeechTests : IDisposable
    {
        private readonly Text2Speech tts = new Text2Speech();
        private readonly BlockingCollection<int> statuses = new BlockingCollection<int>();
        private readonly Dictionary<string, Voice> voices;
        private readonly string outputDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public Text2SpeechTests()
        {
            // the program runs from the folder that holds openjtalk\, sox\ and ffmpeg\
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            Directory.SetCurrentDirectory(Path.Combine(dir, "stubs"));
            Directory.CreateDirectory(outputDir);
            tts.Text2SpeechStatus += e => statuses.Add(e.Status);
            voices = tts.GetVoiceList();
        }

        public void Dispose()
        {
            Directory.Delete(outputDir, true);
        }

        // the statuses that arrive up to the given one, or up to an error
        private List<int> StatusesUntil(int last)
        {
            List<int> list = new List<int>();
            do
            {
                Assert.True(statuses.TryTake(out int status, TimeSpan.FromSeconds(60)), "no status after " + string.Join(",", list));
                list.Add(status);
            } while (list.Last() != last && list.Last() != Text2Speech.STATUS_ERROR);
            return list;
        }

        private static double WaveSeconds(string file)
        {
            byte[] wav = File.ReadAllBytes(file);
            Assert.Equal("RIFF", Encoding.ASCII.GetString(wav, 0, 4));
            Assert.Equal("WAVE", Encoding.ASCII.GetString(wav, 8, 4));
            int byteRate = BitConverter.ToInt32(wav, 28);
            return (double)BitConverter.ToInt32(wav, 40) / byteRate;
        }

        private static void AssertMp3(string file)
        {
            byte[] mp3 = File.ReadAllBytes(file);
            Assert.True(Encoding.ASCII.GetString(mp3, 0, 3) == "ID3" || (mp3[0] == 0xFF && (mp3[1] & 0xE0) == 0xE0), file + " is no MP3");
        }

        [Fact]
        public void Speech_PlaysTheTextAndDeletesThePlayedFile()
        {
            tts.Speech("こんにちは。", voices["openjtalk_mei_normal"]);

            Assert.Equal(new[] { Text2Speech.STATUS_TTS_START, Text2Speech.STATUS_TTS_END, Text2Speech.STATUS_PLAYING, Text2Speech.STATUS_PLAY_END },
                StatusesUntil(Text2Speech.STATUS_PLAY_END));
            // Mono takes Application.ProductName from the assembly that asks for it: here the library
            string tempDir = Path.Combine(Path.GetTempPath(), typeof(Text2Speech).Assembly.GetCustomAttribute<AssemblyProductAttribute>().Product);
            Assert.True(SpinWait.SpinUntil(() => Directory.GetFiles(tempDir, "openjtalk_playing_*").Length == 0, 5000));
        }

        [Fact]
        public void PauseSpeechAndRePlay_WhilePlaying()
        {
            tts.Speech("ただいま読み上げのテストをしています。", voices["openjtalk_mei_normal"]);
            StatusesUntil(Text2Speech.STATUS_PLAYING);

            tts.PauseSpeech();
            Assert.Equal(new[] { Text2Speech.STATUS_TTS_PAUSE }, StatusesUntil(Text2Speech.STATUS_TTS_PAUSE));
            tts.rePlay();
            Assert.Equal(new[] { Text2Speech.STATUS_PLAYING }, StatusesUntil(Text2Speech.STATUS_PLAYING));
            tts.StopSpeech();
        }

        [Fact]
        public void StopSpeech_WhilePlaying()
        {
            tts.Speech("ただいま読み上げのテストをしています。", voices["openjtalk_mei_normal"]);
            StatusesUntil(Text2Speech.STATUS_PLAYING);

            tts.StopSpeech();
            Assert.Equal(Text2Speech.STATUS_TTS_STOP, StatusesUntil(Text2Speech.STATUS_TTS_STOP).Last());
        }

        [Fact]
        public void StopSpeech_WhileOpenJTalkSynthesizes_EndsItAndSavesNothing()
        {
            string wav = Path.Combine(outputDir, "stopped.wav");
            // the engine cannot open its trace file, a pipe that nobody reads, so it is still running when stopped
            File.Delete("openjtalk.log");
            Process.Start("mkfifo", "openjtalk.log").WaitForExit();
            try
            {
                tts.SaveSpeechFile("こんにちは。", voices["openjtalk_mei_normal"], wav);
                Assert.True(SpinWait.SpinUntil(() => OpenJTalkProcesses().Any(), 10000));

                tts.StopSpeech();

                Assert.Equal(new[] { Text2Speech.STATUS_TTS_START, Text2Speech.STATUS_TTS_STOP }, StatusesUntil(Text2Speech.STATUS_TTS_STOP));
                Assert.True(SpinWait.SpinUntil(() => !OpenJTalkProcesses().Any(), 5000), "the engine still runs");
                Assert.False(statuses.TryTake(out int status, 2000), "status " + status + " after the stop");
                Assert.False(File.Exists(wav));
            }
            finally
            {
                OpenJTalkProcesses().ForEach(engine => engine.Kill());
                File.Delete("openjtalk.log");
            }
        }

        // the engine's processes, found by their command line
        private static List<Process> OpenJTalkProcesses()
        {
            List<Process> engines = new List<Process>();
            foreach (string dir in Directory.GetDirectories("/proc"))
            {
                try
                {
                    if (File.ReadAllText(dir + "/cmdline").Contains("open_jtalk.exe"))
                    {
                        engines.Add(Process.GetProcessById(int.Parse(Path.GetFileName(dir))));
                    }
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
                {
                    // not a process, or one that has ended meanwhile
                }
            }
            return engines;
        }

        [Fact]
        public void SaveSpeechFile_OfATextOver500Characters_JoinsItsParts()
        {
            string wav = Path.Combine(outputDir, "long.wav");

            tts.SaveSpeechFile(new string('あ', 601), voices["openjtalk_mei_normal"], wav);

            Assert.Equal(Text2Speech.STATUS_TTS_FILESAVED, StatusesUntil(Text2Speech.STATUS_TTS_FILESAVED).Last());
            Assert.Equal(60.1, WaveSeconds(wav), 2);
        }

        [Theory]
        [InlineData("openjtalk_nitech_jp_atr503_m001")]
        [InlineData("sapi_Microsoft Haruka Desktop")]
        public void SaveSpeechFile_ToWavAndMp3(string voiceKey)
        {
            string wav = Path.Combine(outputDir, "textalk.wav");
            // the extension is an mp3 one in either case
            string mp3 = Path.Combine(outputDir, "textalk.MP3");

            tts.SaveSpeechFile("こんにちは。", voices[voiceKey], wav);
            Assert.Equal(new[] { Text2Speech.STATUS_TTS_START, Text2Speech.STATUS_TTS_END, Text2Speech.STATUS_TTS_FILESAVED },
                StatusesUntil(Text2Speech.STATUS_TTS_FILESAVED));
            Assert.True(WaveSeconds(wav) > 0);

            // the status tells that the file is saved only once it is
            tts.SaveSpeechFile("こんにちは。", voices[voiceKey], mp3);
            Assert.Equal(Text2Speech.STATUS_TTS_FILESAVED, StatusesUntil(Text2Speech.STATUS_TTS_FILESAVED).Last());
            AssertMp3(mp3);
        }

        [Fact]
        public void GetVoiceList_HasTheOpenJTalkVoicesAndTheSapiVoices()
        {
            Assert.Equal(new[] { "openjtalk_mei_angry", "openjtalk_mei_bashful", "openjtalk_mei_happy", "openjtalk_mei_normal", "openjtalk_mei_sad",
                    "openjtalk_nitech_jp_atr503_m001", "sapi_Microsoft Haruka Desktop", "sapi_Microsoft Zira Desktop" },
                voices.Keys.OrderBy(key => key, StringComparer.Ordinal));
            Assert.Equal("女性(日本語：普通のメイ) [Open JTalk]", voices["openjtalk_mei_normal"].DispName);
            Assert.Equal("女性(英語) [Microsoft Zira Desktop]", voices["sapi_Microsoft Zira Desktop"].DispName);
        }

        [Fact]
        public void ReadingLists_ChangeTheTextThatReachesTheEngine()
        {
            string dataPath = System.Windows.Forms.Application.LocalUserAppDataPath;
            string yomiganaFile = dataPath + YomiganaCollection.FileNameYomigana;
            string yomitobashiFile = dataPath + YomitobashiCollection.FileNameYomitobashi;
            try
            {
                // written as SettingWindow writes them
                Save(yomiganaFile, new ObservableCollection<Yomigana> { new Yomigana { Before = "東京", After = "とうきょう" } });
                Save(yomitobashiFile, new ObservableCollection<Yomitobashi> { new Yomitobashi { Word = "（笑）" } });

                tts.SaveSpeechFile("東京へ行く（笑）", voices["openjtalk_mei_normal"], Path.Combine(outputDir, "yomi.wav"));

                Assert.Equal(Text2Speech.STATUS_TTS_FILESAVED, StatusesUntil(Text2Speech.STATUS_TTS_FILESAVED).Last());
                Assert.Equal("とうきょうへ行く", File.ReadAllText("openjtalk.log"));
            }
            finally
            {
                File.Delete(yomiganaFile);
                File.Delete(yomitobashiFile);
            }
        }

        private static void Save<T>(string file, ObservableCollection<T> list)
        {
            using (StreamWriter writer = new StreamWriter(file, false, new UTF8Encoding(false)))
            {
                new XmlSerializer(typeof(ObservableCollection<T>)).Serialize(writer, list);
            }
        }
    }
}
