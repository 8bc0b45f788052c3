/*
 * Binds int states to a ComboBox that lists the values of the enum named by the spec's TypeName.
 * Init refills the list whenever states are replaced, and relies on the base ReplaceStates
 * assigning m_spec before it calls Init. Values travel between state and control as the enum
 * member's integer value. An empty selection stands for differing states and reads back as -1.
 */
using Jallador.SceneGraph;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Jallador.State
{
    public class WinFormsDropDownBinder : BaseWinFormsBinder<int>
    {
        private System.Windows.Forms.ComboBox m_combox;

        public WinFormsDropDownBinder()
        {
        }

        public WinFormsDropDownBinder(IEnumerable<IState> states, ISpec spec, object target)
            : base(states, spec, target)
        {
        }
        
        public override void Init(object target, out Func<IState, int> getter, out Action<IState, int> setter)
        {
            m_combox = (ComboBox)target;
            m_combox.DropDownStyle = ComboBoxStyle.DropDownList;
            // Type.GetType returns null for a name it cannot resolve, and Enum.GetValues then
            // throws ArgumentNullException.
            var enumType = Type.GetType(m_spec.TypeName);
            var enumValues = Enum.GetValues(enumType);
            m_combox.Items.Clear();

            foreach (var val in enumValues)
                m_combox.Items.Add(val);



            // The getter ignores m_type and casts directly, so any state other than
            // ValueState<int> throws InvalidCastException when read.
            getter = (state) =>
            {
                return ((ValueState<int>)state).Value;
            };

            setter = (state, val) =>
            {
                ((ValueState<int>)state).Value = val;
            };

        }

        public override int ControlValue
        {
            // With nothing selected, the boxed -1 converts to -1. Otherwise, Convert.ToInt32
            // returns the member's number; for example, a member declared as 2 gives 2.
            get { return Convert.ToInt32(m_combox.SelectedItem ?? UndefinedValue); }
        }

        public override void SetControlValue(int val, bool isUndefined)
        {
            if (isUndefined)
            {
                m_combox.SelectedIndex = -1;
                return; 
            }

            // Enum.ToObject turns the int into the matching enum member, so it compares equal to
            // the items added in Init.
            m_combox.SelectedItem = Enum.ToObject(Type.GetType(m_spec.TypeName), val);
        }

        public override bool HasUndefinedState
        {
            get { return true; }
        }

        public override int UndefinedValue
        {
            get { return -1; }
        }

        public override void Connect()
        {
            if (!m_connected)
            {
                m_combox.SelectedIndexChanged += OnValueChanged;
                m_connected = true;
            }
        }

        public override void Disconnect()
        {
            if (m_connected)
            {
                m_combox.SelectedIndexChanged -= OnValueChanged;
                m_connected = false;
            }
        }

        private void OnValueChanged(object sender, EventArgs e)
        {
            if (m_internalEdit)
                return;

            ControlValueChanged();
        }
    }
}
