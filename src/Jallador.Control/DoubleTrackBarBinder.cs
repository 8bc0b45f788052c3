/*
 * Keeps a double state and a TrackBar in step both ways: Init hooks the bar's ValueChanged so each
 * move stores the bar's integer in the state, and TransferStateOut copies the state back to the
 * bar only if it changed since the state's last reset. Init must run before either direction is
 * used.
 */
using System;
using System.Windows.Forms;

namespace Jallador.Control
{
    /// <summary>
    /// Binds a <see cref="SingleValueState{T}"/> of double to a TrackBar (whole steps within its range).
    /// </summary>
    public class DoubleTrackBarBinder : IUserInterfaceStateBinder
    {
        SingleValueState<double> m_value;
        TrackBar m_trackBar;

        public void Init(IState state,
                    object uiElement)
        {
            m_value = (SingleValueState<double>)state;
            m_trackBar = (TrackBar)uiElement;
            m_trackBar.ValueChanged +=
                new EventHandler(OnValueChanged);
        }

        public void Init(IState state,
                    object form, string trackBarGetter)
        {
            Init(state, form.GetType().GetProperty(trackBarGetter).GetValue(form, null));
        }

        void OnValueChanged(object sender, EventArgs e)
        {
            m_value.Value = m_trackBar.Value;
        }

        public IState State
        {
            get { return m_value; }
        }

        public void TransferStateOut()
        {
            // Rounds, then clamps to the bar's range, so 7.6 on a 0 to 5 bar becomes 5.
            if (m_value.ValueChanged)
                m_trackBar.Value = (int)System.Math.Max(m_trackBar.Minimum,
                    System.Math.Min(m_trackBar.Maximum, System.Math.Round(m_value.Value)));
        }
    }
}
