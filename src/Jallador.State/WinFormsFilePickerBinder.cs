/*
 * Binds a FilePickerControl's text box and browse button to a string-valued shared state. Init
 * takes the picker's inner text box and button, then looks up a getter and setter for the state
 * type m_type in static tables. Those tables hold StringState by default and can be extended with
 * RegisterState. SetControlValue pushes a state value into the text box and shows an undefined
 * value in gray. Edits flow back through the inherited ControlValueChanged when the user presses
 * Return, when focus leaves the box, or when a dialog returns a path. Connect and Disconnect add
 * or remove those handlers, and m_connected keeps repeated calls from subscribing twice.
 */
#region Using Directives

using Jallador.Algodat;
using Jallador.Math;
using Jallador.SceneGraph;
using Jallador.Runtime;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Keys = System.Windows.Forms.Keys;
using System.IO;

#endregion

namespace Jallador.State
{
    /// <summary>
    /// The string type argument means state values are moved to and from the control as text, using
    /// the getter and setter chosen in Init.
    /// </summary>
    public class WinFormsFilePickerBinder : BaseWinFormsBinder<string>
    {
        /// <summary>
        /// Holds the picker passed as target; the text box and button below are its child controls,
        /// taken in Init.
        /// </summary>
        private FilePickerControl m_filePicker;
        private Button m_button;
        private TextBox m_textBox;

        #region Constructor

        /// <summary>
        /// Creates an uninitialized instance of WinFormsFilePickerBinder.
        /// </summary>
        public WinFormsFilePickerBinder()
        {
        }

        /// <summary>
        /// Creates and initializes an instance of WinFormsFilePickerBinder.
        /// </summary>
        public WinFormsFilePickerBinder(IEnumerable<IState> states, ISpec spec, object target)
            : base(states, spec, target)
        {

        }

        #endregion

        #region Initialisation

        /// <summary>
        /// Initialize the binder using control "target" and store getter and setter for the shared state type.
        /// </summary>
        public override void Init
            (
            object target,
            out Func<IState, string> getter,
            out Action<IState, string> setter
            )
        {
            // The cast throws InvalidCastException if target is not a FilePickerControl, so no
            // handler is ever attached to a wrong control type.
            m_filePicker =(FilePickerControl)target;
            m_textBox = m_filePicker.m_textBox;
            m_button = m_filePicker.m_button;
            // Sets a fixed small point size on the browse button, whatever font the picker was
            // designed with.
            m_button.Font = new Font("Segoe UI", 7.5F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));

            // Determine state type and configure binder accordingly.
            if(!s_getters.TryGetValue(m_type, out getter))
                throw new ArgumentException("binder can not handle this type");
            // Both lookups must succeed. RegisterState always writes both tables together, so a
            // registered type passes both checks.
            if (!s_setters.TryGetValue(m_type, out setter))
                throw new ArgumentException("binder can not handle this type");
        }

        /// <summary>
        /// Returns true if the state type has an undefined value, e.g. because some shared states disagree.
        /// </summary>
        public override bool HasUndefinedState
        {
            // Always true, so shared states that disagree can be shown with the placeholder below
            // instead of picking one value.
            get { return true; }
        }

        /// <summary>
        /// Returns a string representation of an undefined value.
        /// </summary>
        public override string UndefinedValue
        {
            // Shown as text, together with the gray color set in SetControlValue, when the bound
            // states disagree.
            get{ return "<multiple>"; }
        }
        
        #endregion
        #region Control Implementation

         /// <summary>
         /// The color is set before the null check so that a null value still gets the right color.
         /// A null value leaves an empty box rather than a stale path.
         /// </summary>
         public override void SetControlValue(string val, bool isUndefined)
        {
            // Set font color (black or gray) to indicate undefined value state.
            if (isUndefined)
            {
                m_textBox.ForeColor = Color.Gray;
            }
            else
            {
                m_textBox.ForeColor = Color.Black;
            }

            if (val == null)
            {
                m_textBox.Text = string.Empty;
                return;
            }

            m_textBox.Text = val;
        }

        /// <summary>
        /// Returns the raw box text, which includes uncommitted typing and the placeholder text if
        /// it is still shown.
        /// </summary>
        public override string ControlValue
		{
			get
			{
                return m_textBox.Text;
			}
		}

		/// <summary>
		/// The guard matters because a second subscription would make each focus loss or Return
		/// call ControlValueChanged twice.
		/// </summary>
		public override void Connect()
		{
			if (!m_connected)
			{
                m_textBox.LostFocus += new EventHandler(OnLostFocus);
				m_textBox.KeyDown += new KeyEventHandler(OnKeyDown);
                m_button.Click += new EventHandler(OnButtonClick);
                m_connected = true;
			}
		}

		public override void Disconnect()
		{
			if (m_connected)
			{
                // Removing a freshly created delegate works because delegates compare equal when
                // their target and method are the same.
                m_textBox.LostFocus -= new EventHandler(OnLostFocus);
				m_textBox.KeyDown -= new KeyEventHandler(OnKeyDown);
                m_button.Click -= new EventHandler(OnButtonClick);
                m_connected = false;
			}
		}

		/// <summary>
		/// Only Return commits typed text; every other key just edits the box.
		/// </summary>
		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
            {
                ControlValueChanged();
            }
		}

        private void OnLostFocus(object sender, EventArgs e)
        {
            ControlValueChanged();
        }

        private void OnButtonClick(object sender, EventArgs e)
        {
            // A missing "SelectFolderMode" spec entry falls back to false, which selects the file
            // dialog.
            bool selectFolderMode = m_spec.Get("SelectFolderMode", false);

            if (selectFolderMode)
            {
                var dialog = new FolderBrowserDialog();

                // Opens the dialog at the current path when the box is not empty.
                if(!string.IsNullOrEmpty(m_textBox.Text))
                    dialog.SelectedPath = m_textBox.Text;

                // Cancel leaves the text unchanged and raises no change, so the state is not
                // touched.
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    m_textBox.Text = dialog.SelectedPath;
                    ControlValueChanged();
                }
                dialog.Dispose();
            }
            else
            {
                var dialog = new OpenFileDialog();

                // Each dialog option is applied only if the spec names it, so absent keys keep the
                // dialog's own defaults.
                if(m_spec.ContainsKey("Filter"))
                    dialog.Filter = m_spec.Get<string>("Filter");
                if (m_spec.ContainsKey("FilterIndex"))  
                    dialog.FilterIndex= m_spec.Get<int>("FilterIndex");
                if (m_spec.ContainsKey("DefaultExt"))   
                    dialog.DefaultExt = m_spec.Get<string>("DefaultExt");

                if (!string.IsNullOrEmpty(m_textBox.Text))
                {
                    string fileName = m_textBox.Text;
                    // The current text is split so the dialog opens in its folder with the file
                    // preselected; for example "C:\data\scan.txt" gives InitialDirectory "C:\data"
                    // and FileName "scan.txt".
                    dialog.InitialDirectory = Path.GetDirectoryName(fileName);
                    dialog.FileName = Path.GetFileName(fileName);
                }

                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    m_textBox.Text = dialog.FileName;
                    ControlValueChanged();
                }
                dialog.Dispose();
            }
        }

        #endregion

        #region State dictionaries

        /// <summary>
        /// The tables are static, so a registration affects every instance of this binder,
        /// including ones already created.
        /// </summary>
        private static Dictionary<Type, Action<IState, string>> s_setters
            = new Dictionary<Type, Action<IState, string>>()
        {
            {typeof(StringState),      (s, val) => ((StringState)s).Value = val}
        };

        private static Dictionary<Type, Func<IState, string>> s_getters
            = new Dictionary<Type, Func<IState, string>>()
        {
            {typeof(StringState),      s => ((StringState)s).Value}
        };

        public static void RegisterState(Type stateType, Func<IState, string> getter,
                                 Action<IState, string> setter)
        {
            // Indexer assignment replaces an earlier entry for the same type instead of throwing,
            // so a later registration wins.
            s_getters[stateType] = getter;
            s_setters[stateType] = setter;
        }

        #endregion
    }
}
