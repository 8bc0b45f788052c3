using System.Windows.Forms;

namespace Jallador.SceneGraph.UI
{
    /// <summary>
    /// Toggles the bool named <see cref="TriggerName"/> in the environment map whenever
    /// <see cref="TriggerKey"/> is pressed on the render control (in a control scene graph).
    /// </summary>
    public class KeyTriggeredBoolEnv : Instance
    {
        public const string Identifier = "KeyTriggeredBoolEnv";

        public KeyTriggeredBoolEnv() : base(Identifier) { }

        public Keys TriggerKey
        {
            get { return Get<Keys>("TriggerKey"); }
            set { this["TriggerKey"] = value; }
        }

        public string TriggerName
        {
            get { return Get<string>("TriggerName"); }
            set { this["TriggerName"] = value; }
        }

        public string HelpText
        {
            get { return Get<string>("HelpText"); }
            set { this["HelpText"] = value; }
        }
    }
}
