// Stand-in for the phone's sensors: each reads the text file that its variable names, afresh.
using System;
using System.Globalization;
using System.IO;

namespace Windows.Devices.Sensors
{
    public class Accelerometer
    {
        private string m_path;

        public static Accelerometer GetDefault()
        {
            string path = Environment.GetEnvironmentVariable("ACCELEROMETER");
            return path == null ? null : new Accelerometer { m_path = path };
        }

        public AccelerometerReading GetCurrentReading()
        {
            return new AccelerometerReading { AccelerationZ = LightSensor.Read(this.m_path) };
        }
    }

    public class AccelerometerReading
    {
        public double AccelerationZ { get; internal set; }
    }

    public class LightSensor
    {
        private string m_path;

        public static LightSensor GetDefault()
        {
            string path = Environment.GetEnvironmentVariable("LIGHT_SENSOR");
            return path == null ? null : new LightSensor { m_path = path };
        }

        public LightSensorReading GetCurrentReading()
        {
            return new LightSensorReading { IlluminanceInLux = (float)Read(this.m_path) };
        }

        internal static double Read(string path)
        {
            return double.Parse(File.ReadAllText(path), CultureInfo.InvariantCulture);
        }
    }

    public class LightSensorReading
    {
        public float IlluminanceInLux { get; internal set; }
    }
}
