// Stand-in for the phone's Windows.UI.Core: there is one window, and its dispatcher runs each
// handler at once on the calling thread.
using System.Threading.Tasks;

namespace Windows.UI.Core
{
    public delegate void DispatchedHandler();

    public enum CoreDispatcherPriority
    {
        Normal
    }

    public class CoreDispatcher
    {
        public Task RunAsync(CoreDispatcherPriority priority, DispatchedHandler agileCallback)
        {
            agileCallback();
            return Task.CompletedTask;
        }
    }

    public class CoreWindow
    {
        private static readonly CoreWindow s_window = new CoreWindow();

        public CoreDispatcher Dispatcher { get; } = new CoreDispatcher();

        public static CoreWindow GetForCurrentThread()
        {
            return s_window;
        }
    }
}
