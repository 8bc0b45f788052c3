namespace Jallador.SceneGraph.UI
{
    /// <summary>
    /// Binds one control to several states, one per item of the list selection named
    /// <see cref="ListSelection"/>; the states are named <c>TargetName + "." + item</c> and the
    /// selected item's state is shown.
    /// </summary>
    public class UIMultiBinding : Instance
    {
        public const string Identifier = "UIMultiBinding";

        public UIMultiBinding() : base(Identifier) { }

        /// <summary>
        /// The state type, target name prefix, binder type, form and control of the binding.
        /// </summary>
        public UIBinding UIBinding
        {
            get { return Get<UIBinding>("UIBinding"); }
            set { this["UIBinding"] = value; }
        }

        public string ListSelection
        {
            get { return Get<string>("ListSelection"); }
            set { this["ListSelection"] = value; }
        }
    }
}
