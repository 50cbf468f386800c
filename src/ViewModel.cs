/*
 * Samples the microphone, light sensor and accelerometer, feeds each sample to KMeansHandler and
 * shows the resulting readings and audio mode through data binding. Every sample goes through
 * ReadFromMicrophone and then ComputeAverage, which share the capture fields and a one-slot
 * semaphore, so the two calls must always come as a pair. SetSilent and SetLoud record labelled
 * samples, and once two readings exist the first label fixes which cluster means which mode.
 * RunBGTask then maps a new unlabelled sample back to a mode and announces it in a toast. Property
 * changes are raised through a CoreDispatcher captured on the UI thread.
 */
using Windows.UI.Core;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using ProjetPLIM.Services.Interfaces;
using ProjetPLIM.Services;
using Windows.Devices.Sensors;
using AppWPClustering;
using Windows.UI;
using System.Collections.ObjectModel;
using Windows.Media.Capture;
using Windows.ApplicationModel.Core;
using System.Collections.Concurrent;
using Windows.Storage;
using Windows.UI.Notifications;
using Windows.Data.Xml.Dom;
using ProjetPLIM.CoreAudio.Common;
using Windows.Media.MediaProperties;
using Windows.Media.Audio;
using Windows.Storage.Streams;
using System.Runtime.InteropServices.WindowsRuntime;
using X = Windows.UI.Xaml;

namespace ProjetPLIM_FuckItAll
{
    public class ViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for RefreshData, whose setter starts or cancels the refresh loop.
        /// </summary>
        private bool m_refreshData;
        public event PropertyChangedEventHandler PropertyChanged;
        private CancellationTokenSource m_cts;
        private Accelerometer m_acc;
        private LightSensor m_ls;
        private IAudioCaptureStream m_audioCaptureStream;
        private BlockingCollection<AudioBufferCapturedEventArgs> m_recordedAudioBuffer;
        /// <summary>
        /// Indexed by mode (0 silent, 1 loud), holding the cluster number for that mode. It stays
        /// null until DoReading has two readings or LoadDemoData runs.
        /// </summary>
        private int[] m_clustersForMode;
        // One recording at a time, held until ComputeAverage has read it, as all share the fields.
        private readonly SemaphoreSlim m_recording = new SemaphoreSlim(1);

        /// <summary>
        /// async void, so callers cannot await it. The event is raised on the given dispatcher's
        /// thread, letting the background loops update bindings.
        /// </summary>
        protected async virtual void OnPropertyChanged(string propertyName, CoreDispatcher dispatcher)
        {
            if (this.PropertyChanged != null)
            {
                await dispatcher.RunAsync(CoreDispatcherPriority.Normal, new DispatchedHandler(() => {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }));
            }
        }

        public bool RefreshData { get { return this.m_refreshData; } set { this.m_refreshData = value; if (m_refreshData) { this.LaunchRefresh(); } else { this.CancelRefresh(); } } }
        public String CurrentModeString { get; set; } = "Unknown";
        /// <summary>
        /// These setters raise nothing, so code that sets them calls OnPropertyChanged itself.
        /// </summary>
        public double CurrentAccelerometerData { get; set; } = 0;
        public double CurrentLightData { get; set; } = 0.5;
        public double CurrentAudioData { get; set; } = 1;
        public double TimeBeforeReadingData { get; set; } = 1;
        public ObservableCollection<ClusterData> ClusteringData { get; set; }

        public ViewModel()
        {
            this.m_acc = Accelerometer.GetDefault();
            this.m_ls = LightSensor.GetDefault();
        }

        public void LaunchRefresh()
        {
            Debug.WriteLine("Launching...");
            this.m_cts = new CancellationTokenSource();
            CancellationToken ct = this.m_cts.Token;
            // Taken here because the loop runs off the UI thread, so LaunchRefresh must be called
            // from a thread that has a CoreWindow.
            CoreDispatcher dispatcher = CoreWindow.GetForCurrentThread().Dispatcher;
            // StartNew with an async lambda returns as soon as the first await is reached, so its
            // task does not track the loop. The token only stops the start if it is already
            // cancelled.
            Task.Factory.StartNew(async () => {
                while (true)
                {
                    await ReadFromMicrophone();
                    this.CurrentAudioData = ComputeAverage();
                    this.CurrentLightData = this.m_ls.GetCurrentReading().IlluminanceInLux;
                    this.CurrentAccelerometerData = this.m_acc.GetCurrentReading().AccelerationZ;
                    this.OnPropertyChanged("CurrentAudioData", dispatcher);
                    this.OnPropertyChanged("CurrentLightData", dispatcher);
                    this.OnPropertyChanged("CurrentAccelerometerData", dispatcher);
                    // Checked only after a full reading, so a cancel requested during the delay
                    // takes effect after one more roughly 5-second recording.
                    if (ct.IsCancellationRequested)
                    {
                        Debug.WriteLine("Cancelled");
                        break;
                    }
                    
                    Debug.WriteLine("Looping");
                    // Each cycle lasts about 15 seconds: 5 seconds of recording plus this
                    // 10-second pause.
                    await Task.Delay(10000);
                }
            }, this.m_cts.Token);
        }

        public void CancelRefresh()
        {
            Debug.WriteLine("Cancelling...");
            this.m_cts.Cancel();
        }

        public void SetSilent(object sender, X.RoutedEventArgs e)
        {
            CoreDispatcher dispatcher = CoreWindow.GetForCurrentThread().Dispatcher;
            // Mode 0 is silent, matching the order of modeStrings in RunBGTask.
            _ = this.DoReading((X.Controls.Button)sender, 0, dispatcher);
        }

        public void SetLoud(object sender, X.RoutedEventArgs e)
        {
            CoreDispatcher dispatcher = CoreWindow.GetForCurrentThread().Dispatcher;
            _ = this.DoReading((X.Controls.Button)sender, 1, dispatcher);
        }

        /// <summary>
        /// Labels one sample with a mode. The button stays disabled until the reading ends, and the
        /// finally block re-enables it even if the reading fails.
        /// </summary>
        public async Task DoReading(X.Controls.Button sender, int mode, CoreDispatcher dispatcher)
        {
            sender.IsEnabled = false;
            try
            {
                // With the default TimeBeforeReadingData of 1, this waits 1000 ms before
                // recording.
                await Task.Delay((int)(this.TimeBeforeReadingData * 1000));
                await this.ReadFromMicrophone();
                double audioLevel = this.ComputeAverage();
                double lightLevel = this.m_ls.GetCurrentReading().IlluminanceInLux;
                double accLevel = this.m_acc.GetCurrentReading().AccelerationZ;
                KMeansHandler.AddData(accLevel, audioLevel, lightLevel);
                if(KMeansHandler.GetReadingCount() >= 2)
                {
                    // The mapping is fixed once, from the first labelled reading after two
                    // readings exist. For example, mode 1 with last cluster 0 gives [1, 0]. This
                    // holds only for clusters numbered 0 and 1.
                    if(this.m_clustersForMode == null)
                    {
                        this.m_clustersForMode = new int[2];
                        this.m_clustersForMode[mode] = KMeansHandler.GetLastReading();
                        this.m_clustersForMode[1 - mode] = 1 - KMeansHandler.GetLastReading();
                    }
                    this.ClusteringData = KMeansHandler.GetReadings();
                    this.OnPropertyChanged("ClusteringData", dispatcher);
                }
            }
            finally
            {
                sender.IsEnabled = true;
            }
        }

        /// <summary>
        /// Classifies one unlabelled sample. It expects m_clustersForMode to have been set by
        /// DoReading or LoadDemoData.
        /// </summary>
        public async Task RunBGTask()
        {
            await this.ReadFromMicrophone();
            double audioLevel = this.ComputeAverage();
            double lightLevel = this.m_ls.GetCurrentReading().IlluminanceInLux;
            double accLevel = this.m_acc.GetCurrentReading().AccelerationZ;
            KMeansHandler.AddData(accLevel, audioLevel, lightLevel);
            int res = KMeansHandler.GetLastReading();
            this.ClusteringData = KMeansHandler.GetReadings();
            this.OnPropertyChanged("ClusteringData", Windows.UI.Core.CoreWindow.GetForCurrentThread().Dispatcher);
            // Indexed by mode, not by cluster.
            string[] modeStrings = new string[] {"silent", "loud"};
            // Turns a cluster back into a mode. With mapping [1, 0] and res 0, the index is 1, so
            // the mode is "loud".
            int mode = Array.IndexOf(this.m_clustersForMode, res);
            ShowModeToast(modeStrings[mode]);
            this.CurrentModeString = modeStrings[mode];
            this.OnPropertyChanged("CurrentModeString", Windows.UI.Core.CoreWindow.GetForCurrentThread().Dispatcher);
        }

        private void ShowModeToast(string mode)
        {
            // ToastText02 supplies two text elements, filled in order below.
            ToastTemplateType templateType = ToastTemplateType.ToastText02;
            XmlDocument content = ToastNotificationManager.GetTemplateContent(templateType);
            XmlNodeList textNodes = content.GetElementsByTagName("text");
            textNodes[0].AppendChild(content.CreateTextNode("Changing audio mode to " + mode));
            textNodes[1].AppendChild(content.CreateTextNode("Well, if Microsoft had actually implemented this lol"));
            IXmlNode toastNode = content.SelectSingleNode("/toast");
            ((XmlElement)toastNode).SetAttribute("duration", "long");
            ToastNotification toast = new ToastNotification(content);
            ToastNotifier notifier = ToastNotificationManager.CreateToastNotifier();
            notifier.Show(toast);
        }

        /// <summary>
        /// Adds 106 synthetic points on a pool thread, in groups of 30, 5, 5, 16 and 50. Arguments
        /// follow AddData's (accelerometer, audio, light) order, so x is acceleration, z is audio
        /// and y is light. For example, the last group has acceleration 0.9–1.0, audio 60–63 and
        /// light 10–11.
        /// </summary>
        public void LoadDemoData()
        {
            CoreDispatcher dispatcher = CoreWindow.GetForCurrentThread().Dispatcher;
            Task.Factory.StartNew(() => {
                double x = -0.9;
                double y = 1;
                double z = 10;
                Random RNG = new Random();
                for (int i = 0; i < 30; i++)
                {
                    KMeansHandler.AddData(x - RNG.NextDouble() * 0.1, z + RNG.NextDouble() * 3, y + RNG.NextDouble());
                }
                z = 15;
                for (int i = 0; i < 5; i++)
                {
                    KMeansHandler.AddData(x - RNG.NextDouble() * 0.1, z + RNG.NextDouble() * 3, y + RNG.NextDouble());
                }
                z = 10;
                x = 0.9;
                for (int i = 0; i < 5; i++)
                {
                    KMeansHandler.AddData(x + RNG.NextDouble() * 0.1, z + RNG.NextDouble() * 5, y + RNG.NextDouble());
                }
                x = 0;
                y = 5;
                z = 30;
                for (int i = 0; i < 16; i++)
                {
                    KMeansHandler.AddData(x + RNG.NextDouble() * 0.1, z + RNG.NextDouble() * 3, y + RNG.NextDouble());
                }
                x = 0.9;
                y = 10;
                z = 60;
                for (int i = 0; i < 50; i++)
                {
                    KMeansHandler.AddData(x + RNG.NextDouble() * 0.1, z + RNG.NextDouble() * 3, y + RNG.NextDouble());
                }
                // Demo data fixes cluster 0 as silent and cluster 1 as loud.
                this.m_clustersForMode = new int[] {0, 1};
                this.ClusteringData = KMeansHandler.GetReadings();
                this.OnPropertyChanged("ClusteringData", dispatcher);
            });
        }

        /// <summary>
        /// Holds the semaphore after returning, and ComputeAverage releases it. If StartRecording
        /// throws, the semaphore is released here instead, since no ComputeAverage will follow.
        /// </summary>
        private async Task ReadFromMicrophone()
        {
            await this.m_recording.WaitAsync();
            try
            {
                this.StartRecording();
            }
            catch
            {
                this.m_recording.Release();
                throw;
            }
            await Task.Delay(5000);
            this.StopRecording();
        }

        private void StartRecording()
        {
            // A new stream and a new queue for each recording, so ComputeAverage sees only the
            // buffers from this recording.
            this.m_audioCaptureStream = new  AudioCaptureStream(OnAudioStreamActivated, OnAudioBufferCaptured);
            this.m_recordedAudioBuffer = new BlockingCollection<AudioBufferCapturedEventArgs>(new ConcurrentQueue<AudioBufferCapturedEventArgs>());
            this.m_audioCaptureStream.Start();
        }

        private void StopRecording()
        {
            this.m_audioCaptureStream.Stop();
        }

        /// <summary>
        /// Averages each non-empty buffer's elements per recorded byte, then averages those
        /// per-buffer values. Both divisions are on integers, so fractions are dropped. For
        /// example, buffers giving 100 and 51 return 75. It must follow ReadFromMicrophone, because
        /// it releases that call's semaphore.
        /// </summary>
        private double ComputeAverage()
        {
            long avgAmp = 0;
            long count = 0;
            foreach (var currentAudioBuffer in this.m_recordedAudioBuffer)
            {
                // Empty buffers are skipped, so they neither divide by zero nor lower the count.
                if (currentAudioBuffer.BytesRecorded == 0)
                    continue;

                long currentSum = 0;
                foreach (var d in currentAudioBuffer.Buffer)
                    currentSum += d;
				avgAmp += currentSum / currentAudioBuffer.BytesRecorded;
                count++;
            }
            this.m_recording.Release();
            // A recording with no non-empty buffers yields 0.
            if (count == 0)
                return 0;
            avgAmp /= count;
            return avgAmp;
        }

        private void OnAudioBufferCaptured(AudioBufferCapturedEventArgs e)
        {
            // Appends to the queue of the current recording.
            this.m_recordedAudioBuffer.Add(e);
        }

        private void OnAudioStreamActivated(WaveFormat obj)
        {
        }
    }
}
