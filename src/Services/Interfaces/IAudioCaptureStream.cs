/*
 * Starts and stops a sound capture; AudioCaptureStream implements it.
 */
namespace ProjetPLIM.Services.Interfaces
{
    public interface IAudioCaptureStream
    {
        void Start();
        void Stop();
    }
}
