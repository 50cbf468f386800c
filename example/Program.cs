// Plays the phone's part: the page's bindings and controls, and the background run's trigger.
using System;
using System.Globalization;
using System.Threading.Tasks;
using AppWPClustering;
using ProjetPLIM_FuckItAll;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace ProjetPLIM.Example
{
    /// <summary>
    /// Reads commands from standard input until the input ends, one per line, and turns each into
    /// the property set or click that the phone's page would make on one shared view model.
    /// </summary>
    public static class Program
    {
        public static async Task Main()
        {
            ViewModel viewModel = new ViewModel();
            // Every change the view model announces is printed at once through Show, so each
            // command's effect appears as it happens.
            viewModel.PropertyChanged += (sender, e) => Show(viewModel, e.PropertyName);
            // The two buttons stand for the page's buttons and last across commands, so whatever
            // SetSilent or SetLoud leaves on them carries over to the next click.
            Button silentButton = new Button();
            Button loudButton = new Button();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string command = line.Trim();
                switch (command)
                {
                    case "refresh on": viewModel.RefreshData = true; break;
                    case "refresh off": viewModel.RefreshData = false; break;
                    // For example, "wait 2.5" sets 2.5 seconds; the invariant culture makes the
                    // dot the decimal separator on any machine, and text that does not parse falls
                    // through to the usage line.
                    case var _ when command.StartsWith("wait ") && double.TryParse(command.Substring(5), NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds):
                        viewModel.TimeBeforeReadingData = seconds;
                        break;
                    case "silent": viewModel.SetSilent(silentButton, new RoutedEventArgs()); break;
                    case "loud": viewModel.SetLoud(loudButton, new RoutedEventArgs()); break;
                    case "demo": viewModel.LoadDemoData(); break;
                    // Awaited, so no further line is read until the background run has finished.
                    case "background": await viewModel.RunBGTask(); break;
                    default: Console.WriteLine("usage: refresh on | refresh off | wait N | silent | loud | demo | background"); break;
                }
            }
        }

        // What the page's bindings would show.
        private static void Show(ViewModel viewModel, string name)
        {
            // Any other name is looked up by reflection as a public property of ViewModel, so the
            // printed value is the one a binding on that name would show.
            if (name != "ClusteringData")
            {
                Console.WriteLine(FormattableString.Invariant($"{name}: {typeof(ViewModel).GetProperty(name).GetValue(viewModel)}"));
                return;
            }
            Console.WriteLine("ClusteringData:");
            foreach (ClusterData reading in viewModel.ClusteringData)
            {
                // Each value prints with at most three decimals, so 0.9 shows as 0.9 and one third
                // as 0.333.
                Console.WriteLine(FormattableString.Invariant($"  acc {reading.AccelerometerData:0.###} audio {reading.AudioData:0.###} light {reading.LightData:0.###} cluster {reading.Cluster}"));
            }
        }
    }
}
