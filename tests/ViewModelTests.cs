/*
 * Drives the view model against the file-backed stubs. Each test writes the sensor and microphone
 * files, builds a view model whose property-change names are queued in m_changed, acts on it, and
 * polls until the expected change arrives. The k-means readings are static and outlive each test,
 * so checks look only at the newest readings or at those added after a recorded count, and the
 * static constructor makes a loud reading the very first.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AppWPClustering;
using ProjetPLIM.Services;
using ProjetPLIM_FuckItAll;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Xunit;

// The phone's files and the readings are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ProjetPLIM.Tests
{
    public class ViewModelTests
    {
        /// <summary>
        /// Filled by every view model that Phone builds, including ones a test discards, and
        /// emptied only by hand, so Contains can match a change from earlier in the same test.
        /// </summary>
        private readonly ConcurrentQueue<string> m_changed = new ConcurrentQueue<string>();

        // Loud first, so cluster 0 is loud and a mode named by cluster number, not by label, shows.
        static ViewModelTests()
        {
            KMeansHandler.AddData(0.9, 60, 11);
        }

        /// <summary>
        /// The bytes 5 and 15 are expected to give an audio level of 10, their mean; an empty
        /// microphone file, for which the stub's Read returns 0, is expected to give 0. Light and
        /// acceleration come back as written.
        /// </summary>
        [Theory]
        [InlineData(new byte[] { 5, 15 }, 10)]
        [InlineData(new byte[0], 0)]
        public async Task RefreshPublishesWhatThePhoneSenses(byte[] sound, double audio)
        {
            ViewModel viewModel = this.Phone("-0.9", sound, "1");
            viewModel.RefreshData = true;
            // A change of the acceleration is taken as the sign that a reading has been published,
            // and refresh is switched off before the check so the values stop moving.
            await Until(() => this.m_changed.Contains("CurrentAccelerometerData"));
            viewModel.RefreshData = false;
            Assert.Equal((audio, 1, -0.9), (viewModel.CurrentAudioData, viewModel.CurrentLightData, viewModel.CurrentAccelerometerData));
        }

        [Fact]
        public async Task LabelledReadingsNameTheBackgroundMode()
        {
            ViewModel viewModel = this.Phone("0.9", new byte[] { 50, 70 }, "11");
            viewModel.TimeBeforeReadingData = 1.5;
            viewModel.RefreshData = true;
            Button button = new Button();
            Stopwatch watch = Stopwatch.StartNew();
            viewModel.SetLoud(button, new RoutedEventArgs());
            Assert.False(button.IsEnabled);
            await Until(() => button.IsEnabled);
            // With 1.5 seconds set before reading, the labelling click is expected to keep the
            // button disabled for at least 6.5 seconds in all.
            Assert.True(watch.ElapsedMilliseconds >= 6500);
            viewModel.RefreshData = false;
            this.m_changed.Clear();
            // Only the rewritten files matter here; the new view model is discarded, and the
            // assertion below expects the next labelled reading to be the quiet one.
            this.Phone("-0.9", new byte[] { 5, 15 }, "1");
            viewModel.SetSilent(button, new RoutedEventArgs());
            await Until(() => button.IsEnabled);
            Assert.Contains("ClusteringData", this.m_changed);
            // Loud, then quiet: audio 60 from the bytes 50 and 70, then 10 from 5 and 15, with the
            // two in different clusters.
            Assert.Equal(new double[] { 60, 10 }, viewModel.ClusteringData.TakeLast(2).Select(r => r.AudioData));
            Assert.NotEqual(viewModel.ClusteringData[^2].Cluster, viewModel.ClusteringData[^1].Cluster);

            // The toast stub writes its XML to standard output, so redirecting that output
            // captures the notification that RunBGTask raises.
            StringWriter toast = new StringWriter();
            Console.SetOut(toast);
            await viewModel.RunBGTask();
            // The expected mode is silent, the quiet reading's label, even though cluster 0 holds
            // the loud first reading from the static constructor.
            Assert.Equal("silent", viewModel.CurrentModeString);
            Assert.Contains("CurrentModeString", this.m_changed);
            Assert.Contains("<toast duration=\"long\">", toast.ToString());
            Assert.Contains(">Changing audio mode to silent<", toast.ToString());
        }

        [Fact]
        public async Task DemoDataSplitsQuietFromLoud()
        {
            ViewModel viewModel = this.Phone("0", new byte[0], "0");
            // Readings from earlier tests are still there, so the demo set is taken as everything
            // past this count.
            int before = KMeansHandler.GetReadingCount();
            viewModel.LoadDemoData();
            await Until(() => this.m_changed.Contains("ClusteringData"));
            ClusterData[] demo = viewModel.ClusteringData.Skip(before).ToArray();
            Assert.Equal(106, demo.Length);
            // Readings below 20 all share one cluster and those above 50 share one, while the
            // first and last demo readings land in different clusters.
            Assert.Single(demo.Where(r => r.AudioData < 20).Select(r => r.Cluster).Distinct());
            Assert.Single(demo.Where(r => r.AudioData > 50).Select(r => r.Cluster).Distinct());
            Assert.NotEqual(demo[0].Cluster, demo[^1].Cluster);
        }

        [Fact]
        public void NumberingFollowsTheFirstAndTheNewestReading()
        {
            KMeansHandler.AddData(-0.9, 10, 1);
            // Reading 0 is in cluster 0 however many readings came before it, because of the swap
            // at the end of KMeansHandler.Cluster; the quiet reading just added is expected in the
            // other cluster.
            Assert.Equal(0, KMeansHandler.GetReadings()[0].Cluster);
            Assert.Equal(1, KMeansHandler.GetLastReading());
        }

        [Fact]
        public async Task CaptureHandsOnNoBufferAfterStop()
        {
            // A single byte of sound is enough for the stub microphone to fill every buffer.
            this.Phone("0", new byte[] { 5 }, "0");
            int buffers = 0;
            AudioCaptureStream stream = new AudioCaptureStream(format => { }, e => buffers++);
            stream.Start();
            await Task.Delay(350);
            stream.Stop();
            // Counted when Stop returns; the second wait gives the capture loop time to reach the
            // recheck under m_lock, where a late buffer is dropped.
            int stopped = buffers;
            await Task.Delay(350);
            Assert.True(stopped > 0);
            Assert.Equal(stopped, buffers);
        }

        /// <summary>
        /// Points each device variable at its temporary file and writes the values the stubs will
        /// read, then builds a view model whose changes are recorded in m_changed.
        /// </summary>
        private ViewModel Phone(string acceleration, byte[] sound, string light)
        {
            File.WriteAllText(Feed("ACCELEROMETER"), acceleration);
            File.WriteAllText(Feed("LIGHT_SENSOR"), light);
            File.WriteAllBytes(Feed("MICROPHONE"), sound);
            ViewModel viewModel = new ViewModel();
            viewModel.PropertyChanged += (sender, e) => this.m_changed.Enqueue(e.PropertyName);
            return viewModel;
        }

        private static string Feed(string device)
        {
            // Each device always gets the same path in the system temp folder; the stubs look up
            // the variable on each GetDefault call.
            Environment.SetEnvironmentVariable(device, Path.Combine(Path.GetTempPath(), "ProjetPLIM." + device));
            return Environment.GetEnvironmentVariable(device);
        }

        private static async Task Until(Func<bool> condition)
        {
            // Polls every 100 ms for up to 200 rounds, about 20 seconds, then asserts, so a
            // condition that is never met fails the test instead of hanging it.
            for (int i = 0; i < 200 && !condition(); i++)
            {
                await Task.Delay(100);
            }
            Assert.True(condition());
        }
    }
}
