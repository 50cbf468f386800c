// Stand-in for the phone's sensors: each reads the text file that its variable names, afresh.
using System;
using System.Globalization;
using System.IO;

namespace Windows.Devices.Sensors
{
    public class FileSensor
    {
        internal string m_path;

        internal double Read()
        {
            return double.Parse(File.ReadAllText(this.m_path), CultureInfo.InvariantCulture);
        }
    }

    public class Accelerometer : FileSensor
    {
        public static Accelerometer GetDefault()
        {
            string path = Environment.GetEnvironmentVariable("ACCELEROMETER");
            return path == null ? null : new Accelerometer { m_path = path };
        }

        public AccelerometerReading GetCurrentReading()
        {
            return new AccelerometerReading { AccelerationZ = this.Read() };
        }
    }

    public class AccelerometerReading
    {
        /// <summary>
        /// Only the Z axis is filled here; the platform's reading also carries X, Y and a
        /// timestamp.
        /// </summary>
        public double AccelerationZ { get; internal set; }
    }

    public class LightSensor : FileSensor
    {
        public static LightSensor GetDefault()
        {
            string path = Environment.GetEnvironmentVariable("LIGHT_SENSOR");
            return path == null ? null : new LightSensor { m_path = path };
        }

        public LightSensorReading GetCurrentReading()
        {
            return new LightSensorReading { IlluminanceInLux = (float)this.Read() };
        }
    }

    public class LightSensorReading
    {
        public float IlluminanceInLux { get; internal set; }
    }
}
