using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace AppWPClustering
{
    // Splits all readings into clusters 0 and 1 with k-means each time one is added.
    public static class KMeansHandler
    {
        // Readings come from the UI and from pool threads alike.
        private static readonly object s_lock = new object();
        private static readonly List<double[]> s_readings = new List<double[]>();
        private static int[] s_clusters;

        public static void AddData(double accelerometer, double audio, double light)
        {
            lock (s_lock)
            {
                s_readings.Add(new double[] { accelerometer, audio, light });
                s_clusters = Cluster(s_readings);
            }
        }

        public static int GetReadingCount()
        {
            lock (s_lock)
            {
                return s_readings.Count;
            }
        }

        public static int GetLastReading()
        {
            lock (s_lock)
            {
                return s_clusters[s_clusters.Length - 1];
            }
        }

        public static ObservableCollection<ClusterData> GetReadings()
        {
            lock (s_lock)
            {
                return new ObservableCollection<ClusterData>(s_readings.Select((r, i) => new ClusterData { AccelerometerData = r[0], AudioData = r[1], LightData = r[2], Cluster = s_clusters[i] }));
            }
        }

        private static int[] Cluster(List<double[]> readings)
        {
            // Seeded with the first reading and the one farthest from it, so that the numbering
            // does not change from one run to the next.
            double[][] centres = { readings[0], readings.MaxBy(r => Distance(r, readings[0])) };
            int[] clusters = new int[readings.Count];
            while (true)
            {
                bool changed = false;
                for (int i = 0; i < readings.Count; i++)
                {
                    int nearest = Distance(readings[i], centres[0]) <= Distance(readings[i], centres[1]) ? 0 : 1;
                    changed |= nearest != clusters[i];
                    clusters[i] = nearest;
                }
                if (!changed)
                {
                    break;
                }
                centres = new double[][] { Mean(readings, clusters, 0), Mean(readings, clusters, 1) };
            }
            // The centres can drift until the first reading lies nearer cluster 1: swap the numbers
            // back so that cluster 0 always holds it.
            return clusters.Select(c => c ^ clusters[0]).ToArray();
        }

        private static double[] Mean(List<double[]> readings, int[] clusters, int cluster)
        {
            IEnumerable<double[]> members = readings.Where((r, i) => clusters[i] == cluster);
            return new double[] { members.Average(r => r[0]), members.Average(r => r[1]), members.Average(r => r[2]) };
        }

        // Squared, which orders readings by distance as well.
        private static double Distance(double[] a, double[] b)
        {
            return (a[0] - b[0]) * (a[0] - b[0]) + (a[1] - b[1]) * (a[1] - b[1]) + (a[2] - b[2]) * (a[2] - b[2]);
        }
    }
}
