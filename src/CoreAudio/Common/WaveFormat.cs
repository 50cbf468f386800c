/*
 * Describes raw sound as samples per second, bits per sample and channel count, which
 * AudioCaptureStream uses to size each buffer it reads.
 */
namespace ProjetPLIM.CoreAudio.Common
{
    public class WaveFormat
    {
        public WaveFormat(int sampleRate, int bitsPerSample, int channels)
        {
            this.SampleRate = sampleRate;
            this.BitsPerSample = bitsPerSample;
            this.Channels = channels;
        }

        public int SampleRate { get; }
        public int BitsPerSample { get; }
        public int Channels { get; }
    }
}
