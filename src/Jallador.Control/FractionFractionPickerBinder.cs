/*
 * Binds a FractionPicker to a Fraction state. Whichever Init overload is called, the typed one
 * stores both objects and subscribes to the picker's ValueChanged, whose handler copies the
 * picker's Value into the state. TransferStateOut writes the state's Fraction into the picker only
 * when the state reports ValueChanged. The reflection overload first reads the picker from the
 * named property of the form, and throws ArgumentException when that property's value is not a
 * FractionPicker.
 */
using System;
using Jallador.Runtime;
using Jallador.Math;
using System.Windows.Forms;


namespace Jallador.Control
{
    [RegisterTypeInfo]
    internal class FractionFractionPickerBinder : IUserInterfaceStateBinder
    {

        SingleValueState<Fraction> m_value;
        FractionPicker m_fractionPicker;

        public void Init(IState state,
                    object form, string fractionGetter)
        {
            var fractionPicker = form.GetType().
                GetProperty(fractionGetter).
                GetValue(form, null) as FractionPicker;
            if (fractionPicker == null)
            {
                throw new ArgumentException("Could not get FractionPicker");
            }
            this.Init((SingleValueState<Fraction>)state, fractionPicker);
        }

        public void Init(SingleValueState<Fraction> value,
                FractionPicker fractionPicker)
        {
            m_value = value;
            m_fractionPicker = fractionPicker;
            m_fractionPicker.ValueChanged +=
                new EventHandler(OnValueChanged);
        }

        public void Init(IState state,
                    object uiElement)
        {
            Init((SingleValueState<Fraction>)state, (FractionPicker)uiElement);
        }

        void OnValueChanged(object sender, EventArgs e)
        {
            m_value.Value = m_fractionPicker.Value;
        }

        public IState State
        {
            get { return m_value; }
        }

        public void TransferStateOut()
        {
            if (m_value.ValueChanged)
                m_fractionPicker.Value = m_value.Value;
        }
    }
}
