// Stand-in for the 3Dconnexion TDxInput COM interop assembly (TDx.TDxInput), which needs the
// 3Dconnexion driver. No 3D mouse is present here: creating a DeviceClass fails as the COM class
// does on a machine without the driver.
using System;
using System.Runtime.InteropServices;

namespace TDx.TDxInput
{
    /// <summary>A 3D mouse.</summary>
    public interface Device
    {
        void Connect();
        void Disconnect();
        Sensor Sensor { get; }
        Keyboard Keyboard { get; }
    }

    /// <summary>The motion of the 3D mouse's cap since the last period.</summary>
    public interface Sensor
    {
        /// <summary>The sampling period in seconds.</summary>
        double Period { get; }
        Vector3D Translation { get; }
        AngleAxis Rotation { get; }
    }

    /// <summary>The buttons of the 3D mouse.</summary>
    public interface Keyboard
    {
    }

    public interface Vector3D
    {
        double X { get; }
        double Y { get; }
        double Z { get; }
    }

    public interface AngleAxis
    {
        double X { get; }
        double Y { get; }
        double Z { get; }
        double Angle { get; }
    }

    /// <summary>The COM class of the device; there is none here.</summary>
    public class DeviceClass : Device
    {
        public DeviceClass()
        {
            throw new COMException("Class not registered (no 3Dconnexion driver)", unchecked((int)0x80040154));
        }

        public void Connect() { throw new NotSupportedException(); }

        public void Disconnect() { throw new NotSupportedException(); }

        public Sensor Sensor { get { throw new NotSupportedException(); } }

        public Keyboard Keyboard { get { throw new NotSupportedException(); } }
    }
}
