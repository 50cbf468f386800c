// Stand-in for the phone's microphone: it hears the bytes of the file MICROPHONE names, over and over.
using System;
using System.IO;
using ProjetPLIM.CoreAudio.Common;

namespace Windows.Media.Devices
{
    public class Microphone
    {
        private byte[] m_sound;
        private int m_position;

        public WaveFormat Format { get; } = new WaveFormat(8000, 8, 1);

        public static Microphone GetDefault()
        {
            string path = Environment.GetEnvironmentVariable("MICROPHONE");
            return path == null ? null : new Microphone { m_sound = File.ReadAllBytes(path) };
        }

        public int Read(byte[] buffer)
        {
            if (this.m_sound.Length == 0)
            {
                return 0;
            }
            for (int i = 0; i < buffer.Length; i++)
            {
                buffer[i] = this.m_sound[this.m_position++ % this.m_sound.Length];
            }
            return buffer.Length;
        }
    }
}
