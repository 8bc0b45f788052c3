/*
 * Drives the camera from a 3D input device read through the TDxInput library, in one of three
 * modes that can be set at construction or changed later. Construction tries to create and connect
 * the device; if creation throws, a warning is logged and the action stays disconnected, so
 * Perform does nothing. Each Perform reads the sensor's translation and rotation and scales them
 * by the frame time divided by the sensor period and by the sensitivities. It then hands them to
 * the update method for the current mode. The extension methods add a new instance to a
 * controller's standard actions.
 */
namespace Jallador.Rendering
{
    using Jallador.Math;
    using Jallador.Runtime;
    using TDx.TDxInput;

    public static class ControllerActionSpaceNavigatorExtensions
    {
        public static void AddSpaceNavigatorController(this ControllableRenderTask task, ControllerActionSpaceNavigator.Mode mode, double translationSensitivity, double rotationSensitivity)
        {
            // Each call adds a new instance, and the constructor tries to connect to the device
            // immediately.
            task.CameraController.StandardActions.Add(new ControllerActionSpaceNavigator(mode, translationSensitivity, rotationSensitivity));
        }

        public static void AddSpaceNavigatorController(this CameraController cc, ControllerActionSpaceNavigator.Mode mode, double translationSensitivity, double rotationSensitivity)
        {
            cc.StandardActions.Add(new ControllerActionSpaceNavigator(mode, translationSensitivity, rotationSensitivity));
        }
    }

    public class    ControllerActionSpaceNavigator : IControllerAction
    {
        TDx.TDxInput.Device m_spaceMouse;
        TDx.TDxInput.Sensor m_spaceMouseSensor;
        TDx.TDxInput.Keyboard m_spaceMouseKeys;

        bool m_isConnected = false;

        private double m_translationSensitivity;
        private double m_rotationSensitivity;
        private Mode m_mode;
        private V3d m_center;

        public enum Mode { FirstPerson, ObjectExplorer, RollingBall };

        /// <summary>
        /// The defaults are first-person mode, translation sensitivity 10, rotation sensitivity 1
        /// and the origin as center.
        /// </summary>
        public ControllerActionSpaceNavigator()
            : this(Mode.FirstPerson, 10.0, 1.0, V3d.Zero) { }

        public ControllerActionSpaceNavigator(Mode mode, double translationSensitivity, double rotationSensitivity)
            : this(mode, translationSensitivity, rotationSensitivity, V3d.Zero) { }

        public ControllerActionSpaceNavigator(Mode mode, double translationSensitivity, double rotationSensitivity, V3d center)
        {
            m_translationSensitivity = translationSensitivity;
            m_rotationSensitivity = rotationSensitivity;
            m_mode = mode;
            m_center = center;
            Init();
        }

        private void Init()
        {
            try
            {
                m_spaceMouse = new TDx.TDxInput.DeviceClass();
            }
            catch
            {
                Report.Warn("SpaceNavigator could not be initialized");
            }

            // A null device means creation failed, which leaves m_isConnected false.
            if (m_spaceMouse != null)
            {
                // connect to SpaceNavigator device
                m_spaceMouse.Connect();

                // define sensor object
                m_spaceMouseSensor = m_spaceMouse.Sensor;

                // define keyboard
                m_spaceMouseKeys = m_spaceMouse.Keyboard;

                m_isConnected = true;

                Report.Line("SpaceNavigator initialized");
            }
        }

        public void Disconnect()
        {
            try
            {
                if (m_spaceMouse != null)
                    m_spaceMouse.Disconnect();
                // The flag is cleared even when there is no device, so Perform stops reading the
                // sensor after this call.
                m_isConnected = false;

                Report.Line("SpaceNavigator disconnected");
            }
            catch
            {
                Report.Warn("SpaceNavigator could not be disconnected");
            }
        }

        public bool IsConnected { get { return m_isConnected; } }
        public V3d Center { get { return m_center; } set { m_center = value; } }
        public Mode NavigationMode { get { return m_mode; } set { m_mode = value; } }

        public double TranslationSensitivity { get { return m_translationSensitivity; } set { m_translationSensitivity = value; } }
        public double RotationSensitivity { get { return m_rotationSensitivity; } set { m_rotationSensitivity = value; } }

        public void Perform(ControllableViewTrafo viewTrafo, ControllerState state)
        {
            if (!m_isConnected)
                return;

            // Scales input by how many sensor periods this frame spans. For example, a ratio of 2
            // with translation sensitivity 10 turns a raw translation X of 3 into 60.
            double dT = WorldTime.dT / m_spaceMouseSensor.Period;

            V3d translation = new V3d(m_spaceMouseSensor.Translation.X, m_spaceMouseSensor.Translation.Y, m_spaceMouseSensor.Translation.Z);
            // Rotation arrives as an axis plus an angle. The update methods multiply axis
            // components by the angle and use only X, turning about Right, and Z, turning about
            // Up; Y is ignored.
            V3d rotationAxis = new V3d(m_spaceMouseSensor.Rotation.X, m_spaceMouseSensor.Rotation.Y, m_spaceMouseSensor.Rotation.Z);
            double rotationAngle = m_spaceMouseSensor.Rotation.Angle;

            translation *= dT * m_translationSensitivity;
            rotationAngle *= dT * m_rotationSensitivity;

            switch (m_mode)
            {
                case Mode.ObjectExplorer:
                    this.UpdateObjectExplorer(viewTrafo, state, translation, rotationAxis, rotationAngle);
                    return;

                case Mode.RollingBall:
                    this.UpdateRollingBall(viewTrafo, state, translation, rotationAxis, rotationAngle);
                    return;

                case Mode.FirstPerson:
                    this.UpdateFirstPerson(viewTrafo, state, translation, rotationAxis, rotationAngle);
                    return;

                // Any unknown mode value falls back to first-person movement.
                default:
                    this.UpdateFirstPerson(viewTrafo, state, translation, rotationAxis, rotationAngle);
                    return;
            }
        }

        private void UpdateFirstPerson(ControllableViewTrafo viewTrafo, ControllerState state, V3d translation, V3d rotationAxis, double rotationAngle)
        {
            var targetPosition = viewTrafo.Location.Val;
            // Negative sensor Z moves along Forward, X along Right and Y along Up.
            targetPosition = targetPosition + viewTrafo.Forward.Val * (-translation.Z);
            targetPosition = targetPosition + viewTrafo.Right.Val * (translation.X);
            targetPosition = targetPosition + viewTrafo.Up.Val * (translation.Y);
            viewTrafo.Location.Val = targetPosition;

            var rotX = new Rot3d(viewTrafo.Right.Val, rotationAxis.X * rotationAngle);
            var rotZ = new Rot3d(viewTrafo.Up.Val, rotationAxis.Z * rotationAngle);

            // Only the forward direction is rotated; the location stays where the translation put
            // it.
            viewTrafo.Forward.Val = M33d.Transform((M33d)rotX * (M33d)rotZ, viewTrafo.Forward.Val);
        }

        /// <summary>
        /// Orbits the location around m_center and looks at it. The angle is negated relative to
        /// first-person mode, and the translation is ignored.
        /// </summary>
        private void UpdateObjectExplorer(ControllableViewTrafo viewTrafo, ControllerState state, V3d translation, V3d rotationAxis, double rotationAngle)
        {
            var rotX = new Rot3d(viewTrafo.Right.Val, rotationAxis.X * -rotationAngle);
            var rotZ = new Rot3d(viewTrafo.Up.Val, rotationAxis.Z * -rotationAngle);
            var rot = rotX * rotZ;
            var pos = rot.TransformDir(viewTrafo.Location.Val - m_center);

            viewTrafo.Location.Val = m_center + pos;
            viewTrafo.LookAt.Val = m_center;
        }

        private void UpdateRollingBall(ControllableViewTrafo viewTrafo, ControllerState state, V3d translation, V3d rotationAxis, double rotationAngle)
        {
            // movement along camera vectors
            var targetPosition = viewTrafo.Location.Val;
            targetPosition = targetPosition + viewTrafo.Forward.Val * (-translation.Z);
            targetPosition = targetPosition + viewTrafo.Right.Val * (translation.X);
            targetPosition = targetPosition + viewTrafo.Up.Val * (translation.Y);
            viewTrafo.Location.Val = targetPosition;
            // This is the same orbit as the mouse rolling ball, with the sensor's X and Z tilt in
            // place of vertical and horizontal drag. It is applied after the translation, so the
            // orbit starts from the moved location.
            var dxy = new V2d(rotationAxis.X, -rotationAxis.Z) * rotationAngle;

            var axis = viewTrafo.Right.Val * dxy.X - viewTrafo.Up.Val * dxy.Y;
            var rot = new Rot3d(axis, -dxy.Length);
            var pos = rot.TransformDir(viewTrafo.Location.Val - m_center);

            viewTrafo.Location.Val = m_center + pos;
            viewTrafo.LookAt.Val = m_center;
            // Resetting Sky to Up on each call lets the up direction follow the orbit.
            viewTrafo.Sky.Val = viewTrafo.Up.Val;
        }
    }
}
