using System;
using System.Collections.Generic;
using System.Linq;

namespace Jallador.Rendering
{
    using System.Windows.Forms;
    /// <summary>
    /// The CameraController links jallador-built in views with disctinct user-events and transforms perceived changes to the controlled CameraView.
    /// </summary>
    public class CameraController : IDisposable
    {
        private ControllableViewTrafo m_controllableViewTrafo;
        private ICamera m_cam;
        private Control m_control;
        
        /// <summary>
        /// With which control we are associated with to react on events
        /// </summary>
        private Control m_controlledBy;
        
        /// <summary>
        /// This stays null until Init. The setters below forward values only once it exists; until
        /// then InitControl copies the stored values.
        /// </summary>
        private ControllerState m_state;
        private bool m_mouseCursorHidingEnabled = false;
        private bool m_mouseCursorStopsAtScreenBorder = true;

        /// <summary>
        /// needed in case we want the first button's action to only remain active
        /// until the button is released (does concern only the control, which is has been destined for the current action(s))
        /// </summary>
        private MouseButtons FirstButton;

        /// <summary>
        /// Initializes a new instance of the <see cref="CameraController"/> class.
        /// </summary>
        /// <param name="controlledCamera">The controlled camera.</param>
        /// <param name="controllableViewTrafo">The controllable view trafo.</param>
        /// <param name="controlledBy">The controlled by <see cref="System.Windows.Forms.Control"/> for which events should invoke the camera controller.</param>
        public CameraController(ICamera controlledCamera, ControllableViewTrafo controllableViewTrafo, Control controlledBy)
            : this(controlledCamera, controllableViewTrafo, controlledBy, true)
        {
            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CameraController"/> class.
        /// </summary>
        /// <param name="controlledCamera">The controlled camera.</param>
        /// <param name="controllableViewTrafo">The controllable view trafo.</param>
        /// <param name="controlledBy">The controlled by <see cref="System.Windows.Forms.Control"/> for which events should invoke the camera controller.</param>
        /// <param name="init">if set to <c>true</c> the <see cref="Init"/> method gets automatically invoked.</param>
        public CameraController(ICamera controlledCamera, ControllableViewTrafo controllableViewTrafo, Control controlledBy, bool init)
        {
            m_cam = controlledCamera;
            m_controllableViewTrafo = controllableViewTrafo;
            m_controlledBy = controlledBy;
            // With init false, nothing reacts to the mouse and State is null until Init is called.
            if (init) Init();  
        }


        /// <summary>
        /// Initializes the CameraController. User Events are connected to their proper event handler.
        /// </summary>
        public void Init()
        {   
            // Repeated calls do nothing while a control is attached. After Dispose, Init attaches
            // again, but the action lists have been cleared.
            if (m_control != null) return;
            InitControl(m_controlledBy);
        }

        /// <summary>
        /// Gets or sets Camera.
        /// </summary>
        /// <value>The Camera.</value>
        public ICamera Camera
        {
            get { return m_cam; }
            set
            {
                m_cam = value;
                if (m_state != null)
                {
                    // The new camera is passed on so that actions read it through the state.
                    m_state.Camera = value;
                }
            }
        }

        /// <summary>
        /// Gets CameraViewTrafo.
        /// </summary>
        /// <value>The Camera View Trafo.</value>
        public ControllableViewTrafo CameraViewTrafo
        {
            get { return m_controllableViewTrafo; }
        }

        /// <summary>
        /// Gets Control to which the controller is associated.
        /// </summary>
        /// <value>The Controller's <see cref="System.Windows.Forms.Control"/>.</value>
        public Control Control
        {
            get { return m_control; }
        }

        /// <summary>
        /// Gets State of the controller.
        /// </summary>
        /// <value>The <see cref="ControllerState"/>.</value>
        public ControllerState State
        {
            get { return m_state; }
        }

        /// <summary>
        /// The standard actions are invoked to alter the <see cref="ControllableViewTrafo"/>, then every trigger whose condition holds is run.
        /// </summary>
        public void PerformStandardActions()
        {
            if (m_standardActions.Count > 0)
            {
                foreach (IControllerAction action in m_standardActions)
                {
                    action.Perform(m_controllableViewTrafo, m_state);
                }
            }
            // Triggers run after the standard actions. Adding or removing a trigger from an
            // ActionProc changes the dictionary during enumeration and throws.
            foreach (var trigger in m_triggers.Keys)
            {
                if (trigger.TriggerFunc(m_state)) trigger.ActionProc(m_state);
            }
        }

        /// <summary>
        /// Returns whether the mouse cursor hides (e.g. while dragging the mouse) or not.
        /// </summary>
        public Boolean MouseCursorHidingEnabled
        {
            set
            {
                m_mouseCursorHidingEnabled = value;
                // The value is stored so that a state created later by InitControl gets it too.
                if (m_state != null) m_state.MouseCursorHidingEnabled = value;
            }
            get { return m_mouseCursorHidingEnabled; }
        }

        /// <summary>
        /// Returns whether the mouse cursors stops at the screen border, or if it return from the opposite side.
        /// </summary>
        public Boolean MouseCursorStopsAtScreenBorder
        {
            set
            {
                m_mouseCursorStopsAtScreenBorder = value;
                if (m_state != null) m_state.MouseCursorStopsAtScreenBorder = value;
            }
            get { return m_mouseCursorStopsAtScreenBorder; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the control lock to trigger the first action until the mouse button is released.
        /// </summary>
        /// <value>Activate or respectively deactivate the control lock.</value>
        public bool FirstClickControlLock { get; set; }

        /// <summary>
        /// Actions to be invoked by <see cref="PerformStandardActions"/>.
        /// </summary>
        private List<IControllerAction> m_standardActions = new List<IControllerAction>();
        /// <summary>
        /// Used as a set: each trigger is its own key and value, so an equal trigger is kept once.
        /// </summary>
        private Dictionary<Trigger, Trigger> m_triggers = new Dictionary<Trigger, Trigger>();

        /// <summary>
        /// Gets StandardActions.
        /// </summary>
        public List<IControllerAction> StandardActions
        {
            get { return m_standardActions; }
        }

        /// <summary>
        /// Actions to be invoked while left mousebutton down.
        /// </summary>
        private List<IControllerAction> m_leftActions = new List<IControllerAction>();

        /// <summary>
        /// Gets LeftActions.
        /// </summary>
        public List<IControllerAction> LeftActions
        {
            get { return m_leftActions; }
        }

        /// <summary>
        /// Actions to be invoked upon releasing the left mousebutton.
        /// </summary>
        private List<IControllerAction> m_leftClick = new List<IControllerAction>();

        /// <summary>
        /// Gets LeftClick.
        /// </summary>
        public List<IControllerAction> LeftClick
        {
            get { return m_leftClick; }
        }


        /// <summary>
        /// Actions to be invoked while middle mousebutton down.
        /// </summary>
        private List<IControllerAction> m_middleActions = new List<IControllerAction>();

        /// <summary>
        /// Gets MiddleActions.
        /// </summary>
        public List<IControllerAction> MiddleActions
        {
            get { return m_middleActions; }
        }

        /// <summary>
        /// Actions to be invoked while right mousebutton down.
        /// </summary>
        private List<IControllerAction> m_rightActions = new List<IControllerAction>();

        /// <summary>
        /// Gets RightActions.
        /// </summary>
        public List<IControllerAction> RightActions
        {
            get { return m_rightActions; }
        }

        public void AddTrigger(Trigger trigger)
        {
            // Setting through the indexer replaces an existing entry instead of throwing like Add.
            m_triggers[trigger] = trigger;
        }

        public void RemoveTrigger(Trigger trigger)
        {
            // Removing a trigger that is not present does nothing.
            if (m_triggers.ContainsKey(trigger)) m_triggers.Remove(trigger);
        }

        public IEnumerable<Trigger> Triggers
        {
            // This is a live view of the keys. Enumerating it while triggers are added or removed
            // throws.
            get { return m_triggers.Keys; }
        }

        /// <summary>
        /// Event upon releasing a mousebutton, internal use only.
        /// </summary>
        private void MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Click actions run only when the left button is released. Changed is raised only
                // if there was at least one.
                if (m_leftClick.Count > 0)
                    foreach (IControllerAction action in m_leftClick)
                    {
                        action.Perform(m_controllableViewTrafo, m_state);
                    }
                if (m_leftClick.Count > 0 && Changed != null) Changed(this, EventArgs.Empty);
            }
            // Releasing the button that holds the lock frees it. Releasing any other button keeps
            // the lock.
            if (e.Button == FirstButton)
            {
                FirstButton = MouseButtons.None;
            }
        }

        /// <summary>
        /// Event upon pressing a mousebutton, internal use only.
        /// </summary>
        private void MouseDown(object sender, MouseEventArgs e)
        {
            // With the lock on, a press while another button holds it is ignored, actions
            // included. With the lock off, every press takes over FirstButton.
            if (!FirstClickControlLock || (FirstButton == MouseButtons.None))
            {
                FirstButton = e.Button;

                // The actions run once on the press and again on every move while the button
                // counts as held.
                if (e.Button == MouseButtons.Left)
                    if (m_leftActions.Count > 0)
                    {
                        foreach (IControllerAction action in m_leftActions)
                        {
                            action.Perform(m_controllableViewTrafo, m_state);
                        }
                        if (Changed != null) Changed(this, EventArgs.Empty);
                    }

                if (e.Button == MouseButtons.Middle)
                    if (m_middleActions.Count > 0)
                    {
                        foreach (IControllerAction action in m_middleActions)
                        {
                            action.Perform(m_controllableViewTrafo, m_state);
                        }
                        if (Changed != null) Changed(this, EventArgs.Empty);
                    }

                if (e.Button == MouseButtons.Right)
                    if (m_rightActions.Count > 0)
                    {
                        foreach (IControllerAction action in m_rightActions)
                        {
                            action.Perform(m_controllableViewTrafo, m_state);
                        }
                        if (Changed != null) Changed(this, EventArgs.Empty);
                    }
            }
        }

        public event EventHandler Changed;

        /// <summary>
        /// Event upon moving the mouse, internal use only.
        /// </summary>
        private void MouseMove(object sender, MouseEventArgs e)
        {
            // With the lock off, the button state decides, so several held buttons all act. With
            // the lock on, only the first button pressed acts.
            if ((m_state.LeftMouseDown && !FirstClickControlLock) || (FirstButton == MouseButtons.Left))
            {
                if (m_leftActions.Count > 0)
                {
                    foreach (IControllerAction action in m_leftActions)
                    {
                        action.Perform(m_controllableViewTrafo, m_state);
                    }
                    if (Changed != null) Changed(this, EventArgs.Empty);
                }
            }
            if ((m_state.MiddleMouseDown && !FirstClickControlLock) || (FirstButton == MouseButtons.Middle))
            {
                if (m_middleActions.Count > 0)
                {
                    foreach (IControllerAction action in m_middleActions)
                    {
                        action.Perform(m_controllableViewTrafo, m_state);
                    }
                    if (Changed != null) Changed(this, EventArgs.Empty);
                }
            }
            if ((m_state.RightMouseDown && !FirstClickControlLock) || (FirstButton == MouseButtons.Right))
            {
                if (m_rightActions.Count > 0)
                {
                    foreach (IControllerAction action in m_rightActions)
                    {
                        action.Perform(m_controllableViewTrafo, m_state);
                    }
                    if (Changed != null) Changed(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Initializes the control.
        /// </summary>
        /// <param name="newControl">The new control.</param>
        private void InitControl(Control newControl)
        {
            // Detaches the old control's handlers and disposes its state before a new state is
            // made for the new control.
            DisconnectControl();
            m_control = newControl;

            // The settings stored on the controller are copied because this state is new.
            m_state = new ControllerState(m_control, m_cam, m_controllableViewTrafo);
            m_state.MouseCursorHidingEnabled = m_mouseCursorHidingEnabled;
            m_state.MouseCursorStopsAtScreenBorder = m_mouseCursorStopsAtScreenBorder;

            
            // connect events
            m_control.MouseDown += MouseDown;
            m_control.MouseUp += MouseUp;
            m_control.MouseMove += MouseMove;
        }

        /// <summary>
        /// Disconnects the control and clears up all its connection to allow GC.
        /// </summary>
        private void DisconnectControl()
        {
            if (m_control != null)
            {
                m_control.MouseDown -= MouseDown;
                m_control.MouseUp -= MouseUp;
                m_control.MouseMove -= MouseMove;

                // The configured actions are dropped along with the control. Triggers are kept.
                LeftActions.Clear();
                RightActions.Clear();
                MiddleActions.Clear();
                StandardActions.Clear();
                // The disposed state stays referenced, so State returns it after Dispose.
                m_state.Dispose();
                m_control = null;
            }
        }


        public void Dispose()
        {
            DisconnectControl();
        }

                /// <summary>
        /// Gets awailable IControllerActions.
        /// </summary>
        /// <value>The controller actions.</value>
        public static IEnumerable<Type> ControllerActions
        {
            // Looks only in assemblies already loaded. GetTypes throws ReflectionTypeLoadException
            // for an assembly whose types cannot all be loaded. Interfaces and abstract types that
            // extend IControllerAction are listed too.
            get { return (from type in (from assembly in AppDomain.CurrentDomain.GetAssemblies() 
                                        from type in assembly.GetTypes() select new {assembly, type})
                          where type.type.GetInterfaces().Contains(typeof(IControllerAction)) 
                          orderby type.type.Name 
                          select type.type); }
        }

    }

    /// <summary>
    /// Moves the view along its forward direction with the vertical mouse delta, or zooms an
    /// OrthoCamera by changing its width.
    /// </summary>
    public class ControllerActionBackAndForth : IControllerAction
    {
        private Func<bool> m_isActiveFunc;
        private bool m_lockZ;
        private double m_factor = 1.0;
        private double m_lastWidth = 1.0;

        public ControllerActionBackAndForth(double factor)
        {
            m_factor = factor;
        }

        public double Factor
        {
            get { return m_factor; }
            set { m_factor = value; }
        }

        public bool LockZ
        {
            get { return m_lockZ; }
            set { m_lockZ = value; }
        }

        public Func<bool> IsActiveFunc
        {
            get { return m_isActiveFunc; }
            set { m_isActiveFunc = value; }
        }

        public void Perform(ControllableViewTrafo viewTrafo, ControllerState state)
        {
            // A null IsActiveFunc counts as always active.
            if (m_isActiveFunc != null)
                if (m_isActiveFunc() == false)
                    return;

            // Does nothing while Ctrl or Alt is held.
            if (state.IsKeyPressed(Keys.Control) ||
                state.IsKeyPressed(Keys.Alt))
                return;

            var oc = state.Camera as OrthoCamera;

            if (oc != null)
            {
                // The step scales with the width from the previous call. m_lastWidth starts at 1,
                // so width 10 with delta 0.5 (factor and sensitivity 1) first gives 10.5, and the
                // next equal step gives 10.5 + 10.5 * 0.5 = 15.75.
                var zoomval = oc.Width.Val + m_lastWidth * state.DeltaF.Y * m_factor * state.Sensitivity;
                // A width at or below 0 becomes 0.01. Later steps then scale from 0.01 and grow
                // slowly.
                if (zoomval <= 0)
                    zoomval = 0.01;

                oc.Width.Val = zoomval;
                m_lastWidth = zoomval;
                return;
            }

            // A positive Y delta moves backward.
            if (!LockZ)
                viewTrafo.Location.Val -= viewTrafo.Forward.Val * state.DeltaF.Y * m_factor * state.Sensitivity;
            else
                viewTrafo.Location.Val -= viewTrafo.Forward.Val.XYO * state.DeltaF.Y * m_factor * state.Sensitivity; 
        }
    }
    
    /// <summary>
    /// Orbits the location around a center and keeps looking at it.
    /// </summary>
    public class ControllerActionExploreOrient : IControllerAction
    {
        private Func<bool> m_isActiveFunc;
        private Jallador.Math.V3d m_center = Jallador.Math.V3d.Zero;
        private double m_factor = 1.0;
        private Jallador.Math.V3d? m_lastLoc = null;

        public ControllerActionExploreOrient(Jallador.Math.V3d center, double factor)
        {
            m_center = center;
            m_factor = factor;
        }

        public Jallador.Math.V3d Center
        {
            get { return m_center; }
            // Clearing m_lastLoc keeps the next Perform from shifting the newly set center.
            set { m_center = value; m_lastLoc = null; }
        }

        public double Factor
        {
            get { return m_factor; }
            set { m_factor = value; }
        }

        public Func<bool> IsActiveFunc
        {
            get { return m_isActiveFunc; }   
            set { m_isActiveFunc = value; }
        }

        public void SetLocation(Jallador.Math.V3d location)
        {
            m_lastLoc = location;
        }

        public void Perform(ControllableViewTrafo viewTrafo, ControllerState state)
        {
            if (m_isActiveFunc != null)
                if (m_isActiveFunc() == false)
                    return;

            // If the location was moved by something else since the last call, the center moves by
            // the same offset. SetLocation records a location without that shift.
            if (m_lastLoc != null)
            {
                var diff = viewTrafo.Location.Val - m_lastLoc.Value;
                m_center += diff;
            }
         
            // The angles are the negated mouse deltas times the factor.
            var xRot = new Jallador.Math.Rot3d(viewTrafo.Up.Val, state.DeltaF.X * -m_factor);
            var yRot = new Jallador.Math.Rot3d(viewTrafo.Right.Val, state.DeltaF.Y * -m_factor);
            var rot = yRot * xRot;
            var transformed = rot.TransformDir(viewTrafo.Location.Val - m_center);
            viewTrafo.Location.Val = m_center + transformed;
            // LookAt is set to the center, so the view stays aimed at it after the orbit.
            viewTrafo.LookAt.Val = m_center;
            // Recorded so the next call can detect outside moves.
            m_lastLoc = viewTrafo.Location.Val;
        }
    }

    /// <summary>
    /// Turns Forward by the mouse delta, smoothed over recent calls.
    /// </summary>
    public class ControllerActionOrientation : IControllerAction
    {
        private Func<bool> m_isActiveFunc;
        private double m_rightFactor = 1.0;
	private double m_upFactor = 1.0;
        private double m_damping = 0.9; // 0: no damping => 0.9999: very damped
        private Jallador.Math.V2d m_damped = Jallador.Math.V2d.Zero;

        public ControllerActionOrientation(double rightFactor, double upFactor, double dampingFactor)
        {
            m_rightFactor = rightFactor;
            m_upFactor = upFactor;
            // The constructor takes dampingFactor without clamping. The DampingFactor setter
            // clamps to [0, 0.9999].
            m_damping = dampingFactor;
        }

        public void Perform(ControllableViewTrafo viewTrafo, ControllerState state)
        {
            if (viewTrafo == null) return;
            if (m_isActiveFunc != null)
                if (m_isActiveFunc() == false)
                    return;

            if (state.IsKeyPressed(Keys.Control) ||
                state.IsKeyPressed(Keys.Alt))
                return;

            // When the delta points against the smoothed value, that axis's history is dropped, so
            // the turn follows the new direction at once.
            if (Jallador.Math.Fun.Sign(state.DeltaF.X) == -Jallador.Math.Fun.Sign(m_damped.X)) m_damped.X = 0;
            if (Jallador.Math.Fun.Sign(state.DeltaF.Y) == -Jallador.Math.Fun.Sign(m_damped.Y)) m_damped.Y = 0;

            // Exponential smoothing: damped = d * old + (1 - d) * delta. With d 0.9 and a steady
            // delta of 10, the values run 1, 1.9, 2.71 and approach 10.
            var newFactor = 1.0 - m_damping;

            // A zero delta stops that axis at once instead of letting it coast.
            if (state.DeltaF.X == 0) m_damped.X = 0; 
                else m_damped.X = m_damping * m_damped.X + newFactor * state.DeltaF.X;
            if (state.DeltaF.Y == 0) m_damped.Y = 0; 
		else m_damped.Y = m_damping * m_damped.Y + newFactor * state.DeltaF.Y;

            // X turns about Up and uses m_rightFactor. Y turns about Right and uses m_upFactor.
            // Neither is negated here.
            var xRot = new Jallador.Math.Rot3d(viewTrafo.Up.Val, m_damped.X * m_rightFactor );
            var yRot = new Jallador.Math.Rot3d(viewTrafo.Right.Val, m_damped.Y * m_upFactor );
	    var transformed = Jallador.Math.M33d.Transform((Jallador.Math.M33d)yRot * (Jallador.Math.M33d)xRot, viewTrafo.Forward.Val);
	    viewTrafo.Forward.Val = transformed;
        }

        /// <summary>
        /// Returns or sets the average factor used for smoothing over the last calculated mouse delta's. (0: no damping => 0.9999: very damped)
        /// </summary>
        public double DampingFactor
        {
            // Example: 1.5 becomes 0.9999 and -0.2 becomes 0. The upper bound keeps 1 - d above
            // zero, so input always has some effect.
            set { m_damping = System.Math.Min(0.9999, System.Math.Max(0,value)); }
            get { return m_damping; }
        }

        /// <summary>
        /// Gets or sets the right Factor.
        /// </summary>
        public double RightFactor
        {
            get { return m_rightFactor; }
            set { m_rightFactor = value; }
        }

        /// <summary>
        /// Gets or sets the upwards Factor.
        /// </summary>
        public double UpFactor
        {
            get { return m_upFactor; }
            set { m_upFactor = value; }
        }

        public Func<bool> IsActiveFunc
        {
            get { return m_isActiveFunc; }
            set { m_isActiveFunc = value; }
        }
    }

    public class ControllerActionPan : IControllerAction
    {
        private Func<bool> m_isActiveFunc;
	private double m_rightFactor = 1.0;
        private double m_upFactor = 1.0;

        public ControllerActionPan(double rightFactor, double upFactor)
        {
            m_rightFactor = rightFactor;
            m_upFactor = upFactor;
        }

        public double RightFactor
        {
            get { return m_rightFactor; }
            set { m_rightFactor = value; }
        }

        public double UpFactor
        {
            get { return m_upFactor; }
            set { m_upFactor = value; }
        }

        public Func<bool> IsActiveFunc
        {
            get { return m_isActiveFunc; }
            set { m_isActiveFunc = value; }
        }

        public void Perform(ControllableViewTrafo viewTrafo, ControllerState state)
        {
            if (m_isActiveFunc != null)
                if (m_isActiveFunc() == false)
                    return;

            
            if (state.IsKeyPressed(Keys.Control) ||
                state.IsKeyPressed(Keys.Alt)) 
                return;

            Jallador.Math.V2d delta = new Jallador.Math.V2d(state.DeltaF.X, state.DeltaF.Y);
            // A zero delta leaves Location unwritten.
            if (delta == Jallador.Math.V2d.OO) return; 
            
            var oc = state.Camera as OrthoCamera;
            if (oc == null)
            {
           
                // X moves along Right. A positive Y moves against Up.
                viewTrafo.Location.Val += viewTrafo.Right.Val * m_rightFactor  * state.Sensitivity * state.DeltaF.X - viewTrafo.Up.Val * m_upFactor * state.Sensitivity * state.DeltaF.Y;
            }
            else
            {
                // For an OrthoCamera the step is scaled by 0.1 and the visible size. With width
                // 20, X delta 1, factor and sensitivity 1, this is 2 units.
                viewTrafo.Location.Val += viewTrafo.Right.Val *  m_rightFactor * state.Sensitivity * 0.1 * state.DeltaF.X * oc.Width.Val - viewTrafo.Up.Val * m_upFactor * state.Sensitivity * 0.1 * state.DeltaF.Y * oc.Height.Val;
            }
            
            
        }
    }

    /// <summary>
    /// Has no IsActiveFunc and no modifier-key check, so it acts on every Perform.
    /// </summary>
    public class ControllerActionRoll : IControllerAction
    {
        private double m_factor = 1.0;

        public ControllerActionRoll(double factor)
        {
            m_factor = factor;
        }

        public double Factor
        {
            get { return m_factor; }
            set { m_factor = value; }
        }

        public void Perform(ControllableViewTrafo viewTrafo, ControllerState state)
        {
            // Rolls Sky around Forward by the X delta. The Y delta is ignored.
            var rot = new Jallador.Math.Rot3d(viewTrafo.Forward.Val, state.DeltaF.X * m_factor);
            viewTrafo.Sky.Val = Jallador.Math.M33d.Transform((Jallador.Math.M33d)rot, viewTrafo.Sky.Val);
        }
    }
}
