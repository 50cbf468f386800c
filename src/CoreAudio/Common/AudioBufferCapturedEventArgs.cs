/*
 * Hands one captured buffer to a listener; BytesRecorded says how many of its bytes were filled,
 * which can be fewer than its length, or zero.
 */
using System;

namespace ProjetPLIM.CoreAudio.Common
{
    public class AudioBufferCapturedEventArgs : EventArgs
    {
        public AudioBufferCapturedEventArgs(byte[] buffer, int bytesRecorded)
        {
            this.Buffer = buffer;
            this.BytesRecorded = bytesRecorded;
        }

        public byte[] Buffer { get; }
        public int BytesRecorded { get; }
    }
}
