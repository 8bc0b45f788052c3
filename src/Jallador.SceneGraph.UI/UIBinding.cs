using System;

namespace Jallador.SceneGraph.UI
{
    /// <summary>
    /// Binds the state named <see cref="TargetName"/> in the environment map to a WinForms control
    /// through a binder of <see cref="BinderType"/>: a new control of the state type, shown in its
    /// own window (<see cref="FormsName"/> and <see cref="ControlsName"/> are null).
    /// </summary>
    public class UIBinding : Instance
    {
        public const string Identifier = "UIBinding";

        public UIBinding() : base(Identifier) { }

        public Type StateType
        {
            get { return Get<Type>("StateType"); }
            set { this["StateType"] = value; }
        }

        public string TargetName
        {
            get { return Get<string>("TargetName"); }
            set { this["TargetName"] = value; }
        }

        public Type BinderType
        {
            get { return Get<Type>("BinderType"); }
            set { this["BinderType"] = value; }
        }

        public string FormsName
        {
            get { return Get<string>("FormsName"); }
            set { this["FormsName"] = value; }
        }

        public string ControlsName
        {
            get { return Get<string>("ControlsName"); }
            set { this["ControlsName"] = value; }
        }
    }
}
