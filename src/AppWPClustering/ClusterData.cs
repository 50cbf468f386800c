/*
 * One reading of the three sensors, together with the number of the cluster it fell into.
 */
namespace AppWPClustering
{
    public class ClusterData
    {
        public double AccelerometerData { get; set; }
        public double AudioData { get; set; }
        public double LightData { get; set; }
        public int Cluster { get; set; }
    }
}
