// Stand-in for the 3Dconnexion TDxInput COM interop assembly (TDx.TDxInput), which needs the
// 3Dconnexion driver. No 3D mouse is present here: creating a DeviceClass fails as the COM class
// does on a machine without the driver, unless DeviceClass.Attached says a device is plugged in
// (then its sensor reports no motion).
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

    public class Vector3D
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

    public class AngleAxis
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double Angle { get; set; }
    }

    /// <summary>The COM class of the device.</summary>
    public class DeviceClass : Device, Sensor, Keyboard
    {
        /// <summary>Whether a device is plugged in (false: there is none here).</summary>
        public static bool Attached = false;

        public DeviceClass()
        {
            if (!Attached) throw new COMException("Class not registered (no 3Dconnexion driver)", unchecked((int)0x80040154));
            Translation = new Vector3D();
            Rotation = new AngleAxis();
        }

        public void Connect() { }

        public void Disconnect() { }

        public Sensor Sensor { get { return this; } }

        public Keyboard Keyboard { get { return this; } }

        public double Period { get { return 1.0; } }

        public Vector3D Translation { get; private set; }

        public AngleAxis Rotation { get; private set; }
    }
}
