// Stand-in for the phone's Windows.UI.Xaml: the event arguments of a click and a button that can
// be disabled.
namespace Windows.UI.Xaml
{
    public class RoutedEventArgs
    {
    }
}

namespace Windows.UI.Xaml.Controls
{
    public class Button
    {
        public bool IsEnabled { get; set; } = true;
    }
}
