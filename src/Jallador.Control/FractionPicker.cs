/*
 * Shows two NumericUpDown boxes side by side, numerator then denominator, and raises ValueChanged
 * whenever either box changes. Value builds a Fraction from both boxes, and setting it writes each
 * part into its box.
 */
using System;
using System.Windows.Forms;
using Jallador.Math;

namespace Jallador.Control
{
    /// <summary>
    /// Edits a <see cref="Fraction"/>: numerator / denominator.
    /// </summary>
    public class FractionPicker : UserControl
    {
        private NumericUpDown m_numerator = new NumericUpDown();
        private NumericUpDown m_denominator = new NumericUpDown();

        public FractionPicker()
        {
            foreach (var upDown in new[] { m_numerator, m_denominator })
            {
                upDown.Minimum = long.MinValue;
                upDown.Maximum = long.MaxValue;
                upDown.Width = 60;
                // Setting Value changes each box separately, so one assignment can raise
                // ValueChanged up to twice.
                upDown.ValueChanged += (sender, e) => { if (ValueChanged != null) ValueChanged(this, EventArgs.Empty); };
            }
            m_denominator.Left = 70;
            Controls.Add(m_numerator);
            Controls.Add(m_denominator);
            Height = m_numerator.Height;
        }

        public Fraction Value
        {
            // Both box values are decimals within the long range set in the constructor, so the
            // casts to long fit.
            get { return new Fraction((long)m_numerator.Value, (long)m_denominator.Value); }
            set
            {
                m_numerator.Value = value.Numerator;
                m_denominator.Value = value.Denominator;
            }
        }

        public event EventHandler ValueChanged;
    }
}
