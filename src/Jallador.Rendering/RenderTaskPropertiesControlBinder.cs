/*
 * Keeps a RenderTaskPropertiesControl and RenderTaskProps in step in both directions. UI events
 * write the user's choices into the active properties, and TransferStateOut copies the active
 * properties into the control only when a generation counter has moved. In single mode one
 * RenderTaskProps is bound. In multi mode a dictionary of them is keyed by the strings of a
 * ListSelection, and the selected entry becomes the active one on each transfer. An Init overload
 * must run first, since the event handlers and SetSettings all use the control it stores.
 */
using System;
using System.Windows.Forms;
using Jallador.Control;
using Jallador.Runtime;
using Jallador.SceneGraph;
using Jallador.Algodat;
using Jallador.Math;
using Jallador.Base;
using System.Collections.Generic;


namespace Jallador.Rendering
{
    public class RenderTaskPropertiesControlBinder :
        IUserInterfaceMultiStateBinder
    {
        #region Constructor

        public RenderTaskPropertiesControlBinder()
        {}

        #endregion

        #region Initialisation

        /// <summary>
        /// Init with a renderTaskProperties and a control.
        /// </summary>
        public void Init(
            RenderTaskProps renderTaskProperties,
            RenderTaskPropertiesControl control
            )
        {
            // Single-mode Init: m_multiBinder stays false, so TransferStateOut uses only the
            // generation of these properties.
            m_activeProperties = renderTaskProperties;
            m_control = control;
            InitEventHandlers();
        }

        /// <summary>
        /// IUserInterfaceStateBinder implementation. Casts stuff and
        /// uses the typesafe binder.
        /// </summary>
        public void Init(IState state, object uiElement)
        {
            // Casts the state and the UI element to the concrete types; an object of another type
            // throws InvalidCastException.
            Init(
                (Jallador.Rendering.RenderTaskProps)state,
                (Jallador.Rendering.RenderTaskPropertiesControl)uiElement
                );
        }

        /// <summary>
        /// Another version of Init. This one gets form and control via String.
        /// Unfortunately it is necessary to use reflection since
        ///  Form and Control are defined in different CSharp projects.
        /// </summary>
        public void Init(
            IState renderTaskProperties,
            object form,
            string controlGetter
            )
        {
            // Looks up a public property named controlGetter on the form's runtime type and reads
            // the control from it.
            System.Reflection.PropertyInfo property = form.GetType().GetProperty(controlGetter);
            Jallador.Rendering.RenderTaskPropertiesControl control =
                property.GetValue(form, null) as
                    Jallador.Rendering.RenderTaskPropertiesControl;

            // A property value that is not a RenderTaskPropertiesControl becomes null through the
            // as cast and is reported as ArgumentException.
            if (control == null)
            {
                throw new ArgumentException("Could not get RenderTaskPropertyControl");
            }

            Init((RenderTaskProps)renderTaskProperties, control);
        }

        /// <summary>
        /// Initialize multi state binder.
        /// </summary>
        public void Init(
            Dictionary<string, RenderTaskProps>  controllers,
            ListSelection<string>   listSelection,
            RenderTaskPropertiesControl control
            )
        {
            m_multiBinder = true;
            // Copies the dictionary so that later adds or removes on the caller's dictionary do
            // not change the binder's set.
            m_properties = new Dictionary<string, RenderTaskProps>(controllers);
            // With nothing selected the binder starts with no active properties, and every handler
            // then returns early; a selected key missing from the dictionary throws
            // KeyNotFoundException.
            if (listSelection.SelectedItem == null)
            {
                m_activeProperties = null;
            }
            else
            {
                m_activeProperties = m_properties[listSelection.SelectedItem];
            }
            m_listSelection = listSelection;
            m_control = control;
            InitEventHandlers();
        }

        /// <summary>
        /// IUserInterfaceStateBinder implementation. Casts stuff and
        /// uses the typesafe binder.
        /// </summary>
        public void Init(
            Dictionary<string, IState>  states,
            ListSelection<string>   listSelection, object uiElement
            )
        {
            Dictionary<string, RenderTaskProps>  renderTaskProperties =
                new Dictionary<string, RenderTaskProps>();
            // Converts each state to RenderTaskProps under the same key; one value of another type
            // throws InvalidCastException and stops the whole Init.
            foreach (KeyValuePair<string, IState> kvp in states)
            {
                renderTaskProperties.Add(kvp.Key, (RenderTaskProps)kvp.Value);
            }

            Init(renderTaskProperties, listSelection, (RenderTaskPropertiesControl)uiElement);
        }


        /// <summary>
        /// Another version of Init. This one gets form and control via String.
        /// Unfortunately it is necessary to use reflection since
        ///  Form and Control are defined in different CSharp projects.
        /// </summary>
        public void Init(
            Dictionary<string, IState>  states,
            ListSelection<string>   listSelection,
            object form,
            string controlGetter
            )
        {
            // Resolves the control by reflection as the single-state overload does, then converts
            // the states before the multi-mode Init.
            System.Reflection.PropertyInfo property = form.GetType().GetProperty(controlGetter);
            RenderTaskPropertiesControl control = property.GetValue(form, null) as RenderTaskPropertiesControl;

            if (control == null)
            {
                throw new ArgumentException("Could not get RenderTaskPropertiesControl");
            }

            Dictionary<string, RenderTaskProps>  renderTaskProperties =
                new Dictionary<string, RenderTaskProps>();
            foreach (KeyValuePair<string, IState> kvp in states)
            {
                renderTaskProperties.Add(kvp.Key, (RenderTaskProps)kvp.Value);
            }

            Init(renderTaskProperties, listSelection, control);
        }
        /// <summary>
        /// Add states to state binder.
        /// </summary>
        public void AddStates(Dictionary<string, IState> states)
        {
            foreach (KeyValuePair<string, IState> state in states)
            {
                // Existing keys are skipped, so AddStates never replaces an entry already bound,
                // and only new names are added.
                if (!m_properties.ContainsKey(state.Key))
                {
                    m_properties.Add(state.Key, (RenderTaskProps)state.Value);
                }
            }
        }

        #endregion

        #region register the events

        /// <summary>
        /// Radio buttons are wired to Click, which a programmatic Checked change in SetSettings
        /// does not raise. CheckBoxes use CheckedChanged, which does fire when SetSettings assigns
        /// a new value, so those handlers write the same value straight back.
        /// </summary>
        private void InitEventHandlers()
        {
            #region set the event handler of the buttons

            m_control.BackgroundColorButton.Click += OnBackgroundColorButtonClick;
            m_control.CullingClockWiseRadioButton.Click += OnCullingModeChanged;
            m_control.CullingCounterClockWiseRadioButton.Click += OnCullingModeChanged;
            m_control.CullingNoneRadioButton.Click += OnCullingModeChanged;
            m_control.FillSolidRadioButton.Click += OnFillModeChanged;
            m_control.FillWireframeRadioButton.Click += OnFillModeChanged;
            m_control.FillPointRadioButton.Click += OnFillModeChanged;
            m_control.GlobalAxesCheckBox.CheckedChanged += OnGlobalAxesCheckChanged;
            m_control.GlobalBoundingBoxCheckBox.CheckedChanged += OnGlobalBoundingBoxCheckChanged;

            #endregion
        }

        #endregion

        #region control events handler

        private void OnBackgroundColorButtonClick(object sender, System.EventArgs e)
        {
            // A click with no active properties does nothing, which happens in multi mode before
            // any selection.
            if (m_activeProperties == null)
            { return; }
            using (var dialog = new ColorDialog())
            {
                // The dialog opens on the current background color; only OK changes the button and
                // the properties, and Cancel leaves both as they were.
                dialog.Color = m_activeProperties.BackgroundColor.ToColor();
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    m_control.BackgroundColorButton.BackColor = dialog.Color;
                    m_activeProperties.BackgroundColor = new C4f(dialog.Color);
                }
            }
        }

        private void OnCullingModeChanged(object sender, System.EventArgs e)
        {
            if (m_activeProperties == null)
            { return; }
            // The sending radio button selects the cull mode; a sender matching none of the three
            // buttons leaves the mode unchanged.
            if (sender == m_control.CullingClockWiseRadioButton)
            {
                m_activeProperties.GlobalCullMode = CullMode.Clockwise;
            }
            else if (sender == m_control.CullingCounterClockWiseRadioButton)
            {
                m_activeProperties.GlobalCullMode = CullMode.CounterClockwise;
            }
            else if (sender == m_control.CullingNoneRadioButton)
            {
                m_activeProperties.GlobalCullMode = CullMode.None;
            }
        }

        private void OnFillModeChanged(object sender, System.EventArgs e)
        {
            if (m_activeProperties == null)
            { return; }
            // The same dispatch by sender applies to fill mode: solid, wireframe or point.
            if (sender == m_control.FillSolidRadioButton)
            {
                m_activeProperties.GlobalFillMode = FillMode.Solid;
            }
            else if (sender == m_control.FillWireframeRadioButton)
            {
                m_activeProperties.GlobalFillMode = FillMode.Wireframe;
            }
            else if (sender == m_control.FillPointRadioButton)
            {
                m_activeProperties.GlobalFillMode = FillMode.Point;
            }
        }

        private void OnGlobalAxesCheckChanged(object sender, System.EventArgs e)
        {
            if (m_activeProperties == null)
            { return; }
            // The property reads the checkbox's state after the change instead of flipping the
            // stored value.
            m_activeProperties.ShowGlobalAxes = m_control.GlobalAxesCheckBox.Checked;
        }

        private void OnGlobalBoundingBoxCheckChanged(object sender, System.EventArgs e)
        {
            if (m_activeProperties == null)
            { return; }
            m_activeProperties.ShowGlobalBoundingBox = m_control.GlobalBoundingBoxCheckBox.Checked;
        }

        #endregion

        #region transfer functions

        /// <summary>
        /// Copies to the control only if the properties' Generation differs from the last one
        /// copied. Because the stored generation starts at -1, the first call refreshes the
        /// control, unless the properties are also at -1.
        /// </summary>
        private void TransferStateOutSingle()
        {
            if (m_currentGeneration == m_activeProperties.Generation)
            {
                return;
            }

            m_currentGeneration = m_activeProperties.Generation;

            SetSettings();
        }

        private void TransferStateOutMulti()
        {
            // A change in either counter triggers a refresh. For example, if stored generations
            // are 5 and 2 and the user picks another list entry, the list generation changes to 3.
            // The control then shows the new entry even if that entry's own Generation is also 5.
            if (m_currentGeneration == m_activeProperties.Generation &&
                 m_listGeneration == m_listSelection.Generation)
            {
                return;
            }

            m_currentGeneration = m_activeProperties.Generation;
            m_listGeneration = m_listSelection.Generation;

            SetSettings();
        }

        public void TransferStateOut()
        {
            if (m_multiBinder)
            {
                // Multi mode re-reads the active properties from the current selection on every
                // call. With no selection it returns and leaves the control showing the previous
                // entry. A selected key absent from m_properties throws KeyNotFoundException.
                if (m_listSelection != null &&
                     m_listSelection.SelectedItem != null &&
                     m_properties != null)
                {
                    m_activeProperties =
                       m_properties[m_listSelection.SelectedItem];
                }
                else
                { return; }
            }

            if (m_multiBinder)
            { TransferStateOutMulti(); }
            else
            { TransferStateOutSingle(); }
        }

        /// <summary>
        /// Pushes every setting of the active properties into the control; a cull or fill mode
        /// outside the listed cases leaves those radio buttons as they were.
        /// </summary>
        private void SetSettings()
        {
            m_control.GlobalBoundingBoxCheckBox.Checked =
                m_activeProperties.ShowGlobalBoundingBox;
            m_control.GlobalAxesCheckBox.Checked =
                m_activeProperties.ShowGlobalAxes;
            m_control.BackgroundColorButton.BackColor =
                m_activeProperties.BackgroundColor.ToColor();
            switch (m_activeProperties.GlobalCullMode)
            {
                case CullMode.Clockwise:
                    m_control.CullingClockWiseRadioButton.Checked = true;
                    break;
                case CullMode.CounterClockwise:
                    m_control.CullingCounterClockWiseRadioButton.Checked = true;
                    break;
                case CullMode.None:
                    m_control.CullingNoneRadioButton.Checked = true;
                    break;
            }
            switch (m_activeProperties.GlobalFillMode)
            {
                case FillMode.Solid:
                    m_control.FillSolidRadioButton.Checked = true;
                    break;
                case FillMode.Wireframe:
                    m_control.FillWireframeRadioButton.Checked = true;
                    break;
                case FillMode.Point:
                    m_control.FillPointRadioButton.Checked = true;
                    break;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns the active properties, which in multi mode is whichever entry the last
        /// TransferStateOut or Init selected, or null before any selection.
        /// </summary>
        public IState State
        {
            get { return m_activeProperties; }
        }

        #endregion

        #region privates

        private RenderTaskProps m_activeProperties;
        private RenderTaskPropertiesControl m_control;
        private ListSelection<string> m_listSelection;
        /// <summary>
        /// Both generations start at -1 so the first transfer copies the state into the control.
        /// </summary>
        private int m_listGeneration = -1;
        private int m_currentGeneration = -1;
        private bool m_multiBinder;
        /// <summary>
        /// Initialized here so AddStates works before any Init; multi-mode Init replaces it with a
        /// copy of the given dictionary.
        /// </summary>
        private Dictionary<string, RenderTaskProps> m_properties
            = new Dictionary<string, RenderTaskProps>();

        #endregion
    }
}
