// Stand-in for the device-motion plugin (DeviceMotion.Plugin, .Abstractions): there is no
// accelerometer, so no readings come unless someone sends them (SendReading).
using System;

namespace DeviceMotion.Plugin.Abstractions
{
    public enum MotionSensorType { Accelerometer }
    public enum MotionSensorDelay { Game }

    public abstract class MotionValue { }

    public class MotionVector : MotionValue
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

    public class SensorValueChangedEventArgs : EventArgs
    {
        public MotionSensorType SensorType { get; set; }
        public MotionValue Value { get; set; }
    }

    public interface IDeviceMotion
    {
        void Start(MotionSensorType sensorType, MotionSensorDelay interval);
        event EventHandler<SensorValueChangedEventArgs> SensorValueChanged;
    }
}

namespace DeviceMotion.Plugin
{
    using DeviceMotion.Plugin.Abstractions;

    public class DeviceMotionImplementation : IDeviceMotion
    {
        bool started;

        public event EventHandler<SensorValueChangedEventArgs> SensorValueChanged;

        /// <summary>
        /// Both arguments are ignored; unlike the plugin, whose Start begins sampling that sensor
        /// at that rate, this only lets SendReading raise events.
        /// </summary>
        public void Start(MotionSensorType sensorType, MotionSensorDelay interval) { started = true; }

        /// <summary>Delivers one accelerometer reading, as the sensor would once started.</summary>
        public void SendReading(double x, double y, double z)
        {
            if (started)
                SensorValueChanged?.Invoke(this, new SensorValueChangedEventArgs { SensorType = MotionSensorType.Accelerometer, Value = new MotionVector { X = x, Y = y, Z = z } });
        }
    }

    public static class CrossDeviceMotion
    {
        public static IDeviceMotion Current { get; } = new DeviceMotionImplementation();
    }
}
