/*
 * Captures sound from the default microphone and passes it on through two callbacks given at
 * construction: the format once in Start, then buffers of about 100 ms each from a loop on a pool
 * thread. The loop waits, reads, then hands on a buffer for as long as m_capturing stays set. Stop
 * and the hand-over share m_lock, so a buffer is either passed on before Stop returns or dropped.
 */
using System;
using System.Threading.Tasks;
using ProjetPLIM.CoreAudio.Common;
using ProjetPLIM.Services.Interfaces;
using Windows.Media.Devices;

namespace ProjetPLIM.Services
{
    public class AudioCaptureStream : IAudioCaptureStream
    {
        private readonly Action<WaveFormat> m_audioStreamActivated;
        private readonly Action<AudioBufferCapturedEventArgs> m_audioBufferCaptured;
        private readonly object m_lock = new object();
        private bool m_capturing;

        public AudioCaptureStream(Action<WaveFormat> audioStreamActivated, Action<AudioBufferCapturedEventArgs> audioBufferCaptured)
        {
            this.m_audioStreamActivated = audioStreamActivated;
            this.m_audioBufferCaptured = audioBufferCaptured;
        }

        public void Start()
        {
            Microphone microphone = Microphone.GetDefault();
            if (microphone == null)
            {
                // Thrown before any state changes, so m_capturing stays false and neither callback
                // runs.
                throw new InvalidOperationException("No microphone");
            }
            // Set before the loop starts, or its first check could find it false and end at once.
            this.m_capturing = true;
            this.m_audioStreamActivated(microphone.Format);
            Task.Run(() => this.Capture(microphone));
        }

        public void Stop()
        {
            lock (this.m_lock)
            {
                this.m_capturing = false;
            }
        }

        private async Task Capture(Microphone microphone)
        {
            // With the stub's 8000 Hz, 8-bit mono format, the size below is 8000 / 10 * 8 / 8 * 1
            // = 800 bytes.
            WaveFormat format = microphone.Format;
            // One buffer holds 100 ms of sound.
            int bufferSize = format.SampleRate / 10 * format.BitsPerSample / 8 * format.Channels;
            while (this.m_capturing)
            {
                await Task.Delay(100);
                // A fresh array each round, so a listener can keep an earlier buffer without it
                // being overwritten.
                byte[] buffer = new byte[bufferSize];
                int bytesRecorded = microphone.Read(buffer);
                // Checked again under the lock, so that once Stop has returned no late buffer lands
                // in the next recording.
                lock (this.m_lock)
                {
                    if (!this.m_capturing)
                    {
                        return;
                    }
                    // The callback runs while the lock is held, so a concurrent Stop waits until
                    // it returns.
                    this.m_audioBufferCaptured(new AudioBufferCapturedEventArgs(buffer, bytesRecorded));
                }
            }
        }
    }
}
