/*
 * Stand-in for the Windows speech platform (System.Speech), which Mono does not have.
 * Holds only what Text2Speech calls. Its installed voices are "Microsoft Haruka Desktop" and
 * "Microsoft Zira Desktop"; Speak writes a WAVE file of silence in the format given, about a
 * tenth of a second a character, shorter at a higher Rate.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Speech.AudioFormat;

namespace System.Speech.AudioFormat
{
    public enum AudioBitsPerSample
    {
        Eight = 8,
        Sixteen = 16
    }

    public enum AudioChannel
    {
        Mono = 1,
        Stereo = 2
    }

    public class SpeechAudioFormatInfo
    {
        public SpeechAudioFormatInfo(int samplesPerSecond, AudioBitsPerSample bitsPerSample, AudioChannel channel)
        {
            SamplesPerSecond = samplesPerSecond;
            BitsPerSample = (int)bitsPerSample;
            ChannelCount = (int)channel;
        }

        public int SamplesPerSecond { get; }
        public int BitsPerSample { get; }
        public int ChannelCount { get; }
    }
}

namespace System.Speech.Synthesis
{
    public class VoiceInfo
    {
        internal VoiceInfo(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class InstalledVoice
    {
        internal InstalledVoice(string name)
        {
            VoiceInfo = new VoiceInfo(name);
        }

        public VoiceInfo VoiceInfo { get; }
    }

    public class SpeechSynthesizer : IDisposable
    {
        private static readonly string[] voiceNames = { "Microsoft Haruka Desktop", "Microsoft Zira Desktop" };

        private string outputFile;
        private SpeechAudioFormatInfo format;

        public int Volume { get; set; } = 100;

        // -10 (slowest) to 10 (fastest)
        public int Rate { get; set; }

        public ReadOnlyCollection<InstalledVoice> GetInstalledVoices()
        {
            return new ReadOnlyCollection<InstalledVoice>(voiceNames.Select(name => new InstalledVoice(name)).ToList());
        }

        public void SelectVoice(string name)
        {
            if (!voiceNames.Contains(name))
            {
                throw new ArgumentException("Cannot set voice. No matching voice is installed or the voice was disabled.", "name");
            }
        }

        public void SetOutputToWaveFile(string path, SpeechAudioFormatInfo formatInfo)
        {
            outputFile = path;
            format = formatInfo;
        }

        public void Speak(string textToSpeak)
        {
            double seconds = textToSpeak.Length * 0.1 / Math.Pow(3, Rate / 10.0);
            int blockAlign = format.ChannelCount * format.BitsPerSample / 8;
            int dataSize = (int)(seconds * format.SamplesPerSecond) * blockAlign;
            byte[] silence = Enumerable.Repeat(format.BitsPerSample == 8 ? (byte)128 : (byte)0, dataSize).ToArray();

            using (BinaryWriter writer = new BinaryWriter(File.Create(outputFile)))
            {
                writer.Write("RIFF".ToCharArray());
                writer.Write(36 + dataSize);
                writer.Write("WAVEfmt ".ToCharArray());
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)format.ChannelCount);
                writer.Write(format.SamplesPerSecond);
                writer.Write(format.SamplesPerSecond * blockAlign);
                writer.Write((short)blockAlign);
                writer.Write((short)format.BitsPerSample);
                writer.Write("data".ToCharArray());
                writer.Write(dataSize);
                writer.Write(silence);
            }
        }

        public void Dispose()
        {
        }
    }
}
