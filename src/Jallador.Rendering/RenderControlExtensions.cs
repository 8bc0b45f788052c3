/*
 * Defines property-bag descriptions of how a render task attaches either to a control inside a
 * form or to a whole form, plus a wrapper that carries a RenderTaskProps. Each class derives from
 * Instance and passes its Identifier to the base constructor. Its typed properties read and write
 * entries under the string keys in its nested Property class. Constructors store defaults only for
 * the optional settings; names and titles stay unset until a caller assigns them.
 */
using Jallador.Algodat;
using Jallador.SceneGraph;
using Jallador.Rendering;

namespace Jallador.Rendering
{
    public static class RenderUI
    {
        /// <summary>
        /// Describes a render task bound to one control, found by form name plus control name.
        /// </summary>
        public class RenderControlBinding : Instance
        {
            public const string Identifier = "RenderControlBinding";
            
            /// <summary>
            /// The stored keys are these string values, such as "FormsName" and "ControlsName", not
            /// the constant names, so changing a value changes which entry every accessor reads and
            /// writes.
            /// </summary>
            public static class Property
            {
                public const string FormName    = "FormsName";
                public const string ControlName = "ControlsName";
                public const string CreateRenderTask = "CreateRenderTask";
                public const string TaskDelay   = "TaskDelay";
                public const string TaskName    = "TaskName";
                public const string SharedInstanceCacheName = "SharedInstanceCacheName";
            }

            public RenderControlBinding() : base(Identifier)
            {
                // Defaults are a render task is created, no delay and an empty shared cache name;
                // FormName, ControlName and TaskName are not stored here.
                CreateRenderTask = true;
                TaskDelay = 0.0;
                SharedInstanceCacheName = string.Empty;
            }

            public string FormName
            {
                get { return Get<string>(Property.FormName); }
                set { this[Property.FormName] = value; }
            }

            public string ControlName
            {
                get { return Get<string>(Property.ControlName); }
                set { this[Property.ControlName] = value; }
            }

            public string SharedInstanceCacheName
            {
                get { return Get<string>(Property.SharedInstanceCacheName); }
                set { this[Property.SharedInstanceCacheName] = value; }
            }
            
            public bool CreateRenderTask
            {
                get { return Get<bool>(Property.CreateRenderTask); }
                set { this[Property.CreateRenderTask] = value; }
            }

            public string TaskName
            {
                get 
                {
                    // With no explicit TaskName entry the name is derived as FormName followed
                    // directly by ControlName, e.g. "Main" and "View" give "MainView"; once a
                    // TaskName is assigned it always takes precedence.
                    if (Contains(Property.TaskName))
                    { return Get<string>(Property.TaskName); }
                    else
                    { return Get<string>(Property.FormName) + Get<string>(Property.ControlName); } 
                }
                set { this[Property.TaskName] = value; }
            }

            public double TaskDelay
            {
                get { return Get<double>(Property.TaskDelay); }
                set { this[Property.TaskDelay] = value; }
            }
        }

        /// <summary>
        /// Describes a render task bound to a whole form, with window size, title and fullscreen
        /// settings.
        /// </summary>
        public class RenderFormBinding : Instance
        {
            public const string Identifier = "RenderFormBinding";

            public static class Property
            {
                public const string Name        = "Name";
                public const string SharedInstanceCacheName = "SharedInstanceCacheName";
                public const string Title       = "Title";
                public const string Width       = "Width";
                public const string Height      = "Height";
                public const string Fullscreen  = "Fullscreen";
                public const string CreateRenderTask = "CreateRenderTask";
                public const string TaskDelay   = "TaskDelay";
                public const string TaskName    = "TaskName";
                /// <summary>
                /// CreateRenderTarget is stored under the key "ExplicitRenderTarget", which differs
                /// from its constant name.
                /// </summary>
                public const string CreateRenderTarget = "ExplicitRenderTarget";
                public const string RenderTargetProperties = "RenderTargetProperties";
            }

            public RenderFormBinding() : base(Identifier)
            {
                // Defaults give an 800 by 600 windowed form, a render task created with no delay,
                // no explicit render target and an empty shared cache name; RenderTargetProperties
                // receives no default.
                Fullscreen = false;
                Width = 800;
                Height = 600;
                CreateRenderTask = true;
                TaskDelay = 0.0;
                CreateRenderTarget = false;
                SharedInstanceCacheName = string.Empty;
            }

            public string Name
            {
                get { return Get<string>(Property.Name); }
                set { this[Property.Name] = value; }
            }

            public string SharedInstanceCacheName
            {
                get { return Get<string>(Property.SharedInstanceCacheName); }
                set { this[Property.SharedInstanceCacheName] = value; }
            }

            public string Title
            {
                get { return Get<string>(Property.Title); }
                set { this[Property.Title] = value; }
            }

            public int Width
            {
                get { return Get<int>(Property.Width); }
                set { this[Property.Width] = value; }
            }

            public int Height
            {
                get { return Get<int>(Property.Height); }
                set { this[Property.Height] = value; }
            }

            public bool Fullscreen
            {
                get { return Get<bool>(Property.Fullscreen); }
                set { this[Property.Fullscreen] = value; }
            }
            
            public bool CreateRenderTask
            {
                get { return Get<bool>(Property.CreateRenderTask); }
                set { this[Property.CreateRenderTask] = value; }
            }

            public string TaskName
            {
                get 
                {
                    // With no explicit TaskName entry the form's Name is used as the task name,
                    // e.g. Name "Main" gives task "Main".
                    if (Contains(Property.TaskName))
                    { return Get<string>(Property.TaskName); }
                    else
                    { return Get<string>(Property.Name); } 
                }
                set { this[Property.TaskName] = value; }
            }

            public double TaskDelay
            {
                get { return Get<double>(Property.TaskDelay); }
                set { this[Property.TaskDelay] = value; }
            }

            public bool CreateRenderTarget
            {
                get { return Get<bool>(Property.CreateRenderTarget); }
                set { this[Property.CreateRenderTarget] = value; }
            }

            public RenderTargetProperties RenderTargetProperties
            {
                get { return Get<RenderTargetProperties>(Property.RenderTargetProperties); }
                set { this[Property.RenderTargetProperties] = value; }
            }
        }

        /// <summary>
        /// Wraps a RenderTaskProps value so it can be stored as an Instance.
        /// </summary>
        public class RenderTaskProperties : Instance
        {
            public const string Identifier = "RenderTaskProperties";

            public RenderTaskProperties(RenderTaskProps properties) : base(Identifier)
            {
                // The constructor and the Properties getter must use this same literal key, or
                // Properties reads a different entry.
                this["RenderTaskProperties"] = properties;
            }

            public RenderTaskProps Properties { get { return Get<RenderTaskProps>("RenderTaskProperties"); } }
        }
    }
}
