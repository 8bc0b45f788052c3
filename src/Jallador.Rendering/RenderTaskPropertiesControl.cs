/*
 * Shows a render task's settings in a fixed-layout WinForms panel. The panel only builds and
 * places its controls and hands them out through read-only properties; it attaches no event
 * handlers and holds no reference to the settings. Register pairs the panel type with the settings
 * type and a binder type in the WinForms binder manager, so the binder is the part that connects
 * these controls to the settings.
 */
using System.Drawing;
using System.Windows.Forms;
using Jallador.Control;
using Jallador.Runtime;

namespace Jallador.Rendering
{
    /// <summary>
    /// The panel of a render task's settings (background colour, cull and fill mode, global axes
    /// and bounding box), kept in sync with its <see cref="RenderTaskProps"/> by a
    /// <see cref="RenderTaskPropertiesControlBinder"/>.
    /// </summary>
    public class RenderTaskPropertiesControl : UserControl
    {
        /// <summary>
        /// The controls are built in field initializers, so they exist before the constructor
        /// places them into group boxes.
        /// </summary>
        private Button m_backgroundColorButton = new Button { Text = "Background", Location = new Point(8, 8), Width = 100 };
        /// <summary>
        /// These three radio buttons are positioned relative to the Culling group box, not the
        /// panel, and share that container, so WinForms makes them exclusive.
        /// </summary>
        private RadioButton m_cullingNone = new RadioButton { Text = "None", Location = new Point(8, 18) };
        private RadioButton m_cullingClockWise = new RadioButton { Text = "Clockwise", Location = new Point(8, 40) };
        private RadioButton m_cullingCounterClockWise = new RadioButton { Text = "Counter-clockwise", Location = new Point(8, 62), Width = 140 };
        /// <summary>
        /// These share the Fill group box, so they are exclusive among themselves but independent
        /// of the culling choice.
        /// </summary>
        private RadioButton m_fillSolid = new RadioButton { Text = "Solid", Location = new Point(8, 18) };
        private RadioButton m_fillWireframe = new RadioButton { Text = "Wireframe", Location = new Point(8, 40) };
        private RadioButton m_fillPoint = new RadioButton { Text = "Point", Location = new Point(8, 62) };
        /// <summary>
        /// The y value 214 is where the Fill box ends (126 plus its height of 88), so the check
        /// boxes follow directly below it.
        /// </summary>
        private CheckBox m_globalAxes = new CheckBox { Text = "Global axes", Location = new Point(8, 214) };
        private CheckBox m_globalBoundingBox = new CheckBox { Text = "Bounding box", Location = new Point(8, 236), Width = 120 };

        public RenderTaskPropertiesControl()
        {
            // The two group boxes stack vertically: Culling spans y 38 to 126 and Fill starts at
            // 126.
            var culling = new GroupBox { Text = "Culling", Location = new Point(8, 38), Size = new Size(160, 88) };
            culling.Controls.AddRange(new System.Windows.Forms.Control[] { m_cullingNone, m_cullingClockWise, m_cullingCounterClockWise });
            var fill = new GroupBox { Text = "Fill", Location = new Point(8, 126), Size = new Size(160, 88) };
            fill.Controls.AddRange(new System.Windows.Forms.Control[] { m_fillSolid, m_fillWireframe, m_fillPoint });
            Controls.AddRange(new System.Windows.Forms.Control[] { m_backgroundColorButton, culling, fill, m_globalAxes, m_globalBoundingBox });
            // This fixed size must grow if controls are added below the bounding box check box.
            Size = new Size(176, 262);
        }

        /// <summary>
        /// Registers the panel and its binder as the WinForms control of <see cref="RenderTaskProps"/>.
        /// </summary>
        [Execute]
        public static void Register()
        {
            // Only types are passed here, so the panel's constructor stays parameterless for
            // whoever creates it.
            WinFormsBinderManager.Singleton.Register(typeof(RenderTaskProps), typeof(RenderTaskPropertiesControl), typeof(RenderTaskPropertiesControlBinder));
        }

        /// <summary>
        /// These accessors expose the controls so the binder type registered above can read and
        /// change them.
        /// </summary>
        public Button BackgroundColorButton { get { return m_backgroundColorButton; } }

        public RadioButton CullingNoneRadioButton { get { return m_cullingNone; } }

        public RadioButton CullingClockWiseRadioButton { get { return m_cullingClockWise; } }

        public RadioButton CullingCounterClockWiseRadioButton { get { return m_cullingCounterClockWise; } }

        public RadioButton FillSolidRadioButton { get { return m_fillSolid; } }

        public RadioButton FillWireframeRadioButton { get { return m_fillWireframe; } }

        public RadioButton FillPointRadioButton { get { return m_fillPoint; } }

        public CheckBox GlobalAxesCheckBox { get { return m_globalAxes; } }

        public CheckBox GlobalBoundingBoxCheckBox { get { return m_globalBoundingBox; } }
    }
}
