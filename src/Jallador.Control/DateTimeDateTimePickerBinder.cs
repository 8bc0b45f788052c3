/*
 * Binds a DateTimePicker to a DateTime state. The typed Init fills an unset state with the current
 * time, turns the picker into a spin control with a fixed text format, and subscribes to
 * ValueChanged so picker edits flow into the state. TransferStateOut sends the state to the picker
 * only when the state reports a change. The other Init overloads only locate or cast the picker
 * and then delegate.
 */
using System;
using Jallador.Runtime;
using System.Windows.Forms;


namespace Jallador.Control
{
    [RegisterTypeInfo]
    internal class DateTimeDateTimePickerBinder : IUserInterfaceStateBinder
    {

        SingleValueState<DateTime> m_value;
        DateTimePicker m_dateTimePicker;

        public void Init(SingleValueState<DateTime> value,
                DateTimePicker dateTimePicker)
        {
            // DateTime.MinValue counts as "no value yet", so in that case the state is set to
            // DateTime.Now before binding.
            if (value.Value != System.DateTime.MinValue)
            {
                m_value = value;
                m_dateTimePicker = dateTimePicker;
            }
            else
            {
                m_value = value;
                m_value.Value = System.DateTime.Now;
                m_dateTimePicker = dateTimePicker;
            }
            m_dateTimePicker.ShowUpDown = true;
            m_dateTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            // The quoted separators are literal. The text reads month/day/four-digit year, then
            // 12-hour hour:minute and an AM/PM designator, whatever the culture's separators are.
            m_dateTimePicker.CustomFormat = "MM'/'dd'/'yyyy hh':'mm tt";
            m_dateTimePicker.ValueChanged +=
                new EventHandler(OnValueChanged);
        }

        public void Init(IState state,
                    object form, string dateTimeGetter)
        {
            var dateTimePicker = form.GetType().
                GetProperty(dateTimeGetter).
                GetValue(form, null) as DateTimePicker;
            if (dateTimePicker == null)
            {
                throw new ArgumentException("Could not get DateTimePicker");
            }
            this.Init((SingleValueState<DateTime>)state, dateTimePicker);
        }

        public void Init(IState state,
                    object uiElement)
        {
            Init((SingleValueState<DateTime>)state,
                (DateTimePicker)uiElement);
        }

        void OnValueChanged(object sender, EventArgs e)
        {
            m_value.Value = m_dateTimePicker.Value;
        }

        public IState State
        {
            get { return m_value; }
        }

        public void TransferStateOut()
        {
            if (m_value.ValueChanged)
                m_dateTimePicker.Value = m_value.Value;
        }
    }
}
