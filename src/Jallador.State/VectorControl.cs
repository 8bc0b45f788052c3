using System;
using System.Linq;
using System.Windows.Forms;
using Jallador.Math;

namespace Jallador.State
{
    /// <summary>
    /// Edits a <see cref="V3d"/> in three numeric fields, side by side. <see cref="ValueChanged"/> is
    /// raised when the user edits a field, not when <see cref="Value"/> is set.
    /// </summary>
    public class VectorControl : UserControl
    {
        private NumericUpDown[] m_fields;
        private bool m_setting;

        /// <summary>
        /// Raised when the user has changed an element.
        /// </summary>
        public event EventHandler ValueChanged;

        public VectorControl()
        {
            m_fields = new NumericUpDown[3];
            for (int i = 2; i >= 0; i--)
            {
                m_fields[i] = new NumericUpDown { Dock = DockStyle.Left, Width = 60, DecimalPlaces = 3 };
                m_fields[i].ValueChanged += OnFieldChanged;
                Controls.Add(m_fields[i]);
            }
            Height = m_fields[0].Height;
        }

        /// <summary>
        /// The smallest value of each element.
        /// </summary>
        public decimal Minimum
        {
            get { return m_fields[0].Minimum; }
            set { foreach (var f in m_fields) f.Minimum = value; }
        }

        /// <summary>
        /// The largest value of each element.
        /// </summary>
        public decimal Maximum
        {
            get { return m_fields[0].Maximum; }
            set { foreach (var f in m_fields) f.Maximum = value; }
        }

        /// <summary>
        /// The step of the up and down buttons.
        /// </summary>
        public decimal Increment
        {
            get { return m_fields[0].Increment; }
            set { foreach (var f in m_fields) f.Increment = value; }
        }

        /// <summary>
        /// The vector shown; elements outside the range are clamped.
        /// </summary>
        public V3d Value
        {
            get { return new V3d((double)m_fields[0].Value, (double)m_fields[1].Value, (double)m_fields[2].Value); }
            set
            {
                m_setting = true;
                var v = new[] { value.X, value.Y, value.Z };
                for (int i = 0; i < 3; i++)
                    m_fields[i].Value = System.Math.Min(Maximum, System.Math.Max(Minimum, (decimal)v[i]));
                m_setting = false;
            }
        }

        /// <summary>
        /// Enables the elements whose flag is true (x, y, z); null enables all.
        /// </summary>
        public void SetEnabledElements(bool[] enabled)
        {
            for (int i = 0; i < 3; i++) m_fields[i].Enabled = enabled == null || (i < enabled.Length && enabled[i]);
        }

        private void OnFieldChanged(object sender, EventArgs e)
        {
            var handler = ValueChanged;
            if (!m_setting && handler != null) handler(this, EventArgs.Empty);
        }
    }
}
