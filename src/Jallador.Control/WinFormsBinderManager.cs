/*
 * Keeps one process-wide table from state types to a WinForms control type and binder type, and
 * creates instances of either from it. The static constructor builds the only instance and loads
 * the default pairings before Singleton can be read. Register adds or replaces entries. Lookups
 * match the exact state type, and the create methods return null when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Jallador.Runtime;
using Jallador.Math;

namespace Jallador.Control
{
    public class WinFormsBinderManager : IUserInterfaceBinderManager
    {
        static WinFormsBinderManager()
        {
            s_singleton = new WinFormsBinderManager();
            s_singleton.RegisterDefaultWinFormsControllers();
        }

        private static WinFormsBinderManager s_singleton;
		/// <summary>
		/// One entry per state type; registering the same type again overwrites it.
		/// </summary>
		private Dictionary<Type, ControlBinderInfo> m_dict = new Dictionary<Type, ControlBinderInfo>();

        private WinFormsBinderManager()
        { }

        public static WinFormsBinderManager Singleton
        {
            get
            {
                return s_singleton;
            }
        }

        public void Register(Type stateType, Type uiControlType, Type binderType)
        {
            // Removing first avoids the ArgumentException that Dictionary.Add throws on a
            // duplicate key; the replacement is logged.
            if (m_dict.ContainsKey(stateType))
            {
                Report.Line("binder for type {0} already existed, replaced with new one", stateType);
                m_dict.Remove(stateType);
            }

            m_dict.Add(stateType, ControlBinderInfo.Create(uiControlType, binderType));
        }

        public ControlBinderInfo GetMatchingTypes(Type stateType)
        {
            // Exact key only: a derived state type gets null, not its base type's entry.
            if (!m_dict.ContainsKey(stateType)) return null;
            return m_dict[stateType];
        }
		
		public object CreateMatchingControl(Type stateType)
		{
			ControlBinderInfo cInfo = GetMatchingTypes(stateType);
            if (cInfo == null || cInfo.ControlType == null) return null;

            // Needs a public parameterless constructor on the control type, else Activator throws.
            return Activator.CreateInstance(cInfo.ControlType);
		}

		public IUserInterfaceStateBinder CreateMatchingBinder(Type stateType)
		{
            ControlBinderInfo cInfo = GetMatchingTypes(stateType);
            if (cInfo == null) return null;

            Type binderType = cInfo.BinderType;
            if (binderType != null)
            {
                // Throws InvalidCastException if the registered type does not implement
                // IUserInterfaceStateBinder.
                return (IUserInterfaceStateBinder)Activator.CreateInstance(binderType);
            }
            else
            {
                return null;
            }
		}

        public void CreateControlAndBinder(Type stateType, out object control, out IUserInterfaceStateBinder binder)
        {
            // The two lookups are independent, so either out value can be null.
            control = CreateMatchingControl(stateType);
            binder = CreateMatchingBinder(stateType);
        }

        /// <summary>
        /// registeres the most common matches of state types with WinForms gui controls
        /// </summary>
        private void RegisterDefaultWinFormsControllers()
		{
		    Register(typeof(ListSelection<string>), typeof(ComboBox), typeof(ListSelectionComboBoxBinder<string>));
		    // The next line replaces this entry, so SingleValueState<double> ends up with
		    // NumericUpDown and DoubleNumericUpDownBinder, and a replacement message is logged
		    // during static initialization.
		    Register(typeof(SingleValueState<double>), typeof(TrackBar), typeof(DoubleTrackBarBinder));
		    Register(typeof(SingleValueState<double>), typeof(NumericUpDown), typeof(DoubleNumericUpDownBinder));
		    Register(typeof(SingleValueState<int>), typeof(NumericUpDown), typeof(IntNumericUpDownBinder));
		    Register(typeof(SingleValueState<long>), typeof(NumericUpDown), typeof(LongNumericUpDownBinder));
		    Register(typeof(SingleValueState<float>), typeof(NumericUpDown), typeof(FloatNumericUpDownBinder));
		    Register(typeof(SingleValueState<string>), typeof(TextBox), typeof(StringTextBoxBinder));
		    Register(typeof(SingleValueState<DateTime>), typeof(DateTimePicker), typeof(DateTimeDateTimePickerBinder));
		    Register(typeof(SingleValueState<bool>), typeof(CheckBox), typeof(BoolCheckBoxBinder));
		    Register(typeof(SingleValueState<Fraction>), typeof(FractionPicker), typeof(FractionFractionPickerBinder));
		}
	}
}
