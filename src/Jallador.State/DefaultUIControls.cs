/*
 * Maps state types to string ids that name a default UI control, so a caller can ask which kind of
 * control should display a given state. The static constructor fills one shared table with
 * built-in mappings before any member is used. Register then adds or overwrites entries, and
 * GetIdForStateType reads them.
 */
using Jallador.Math;
using System;
using System.Collections.Generic;

namespace Jallador.State
{
    public static class DefaultUIControls
    {
        /// <summary>
        /// Keys are matched by exact Type, so ValueState&lt;int&gt; and ValueState&lt;uint&gt; are
        /// separate entries, and a subclass of a registered type finds no entry.
        /// </summary>
        static Dictionary<Type, string> m_dict;

        /// <summary>
        /// This runs once, before the first access to any static member, so Register and
        /// GetIdForStateType always find an initialized table.
        /// </summary>
        static DefaultUIControls()
        {
            InitDefaultControls();
        }

        /// <summary>
        /// These are the string ids stored as dictionary values; callers compare returned ids
        /// against these constants.
        /// </summary>
        public static class Property
        {
            public const string Label = "Label";
            public const string TextBox = "TextBox";
            public const string CheckBox = "CheckBox";
            public const string RadioButton = "RadioButton";
            public const string ListBox = "ListBox";
            public const string CheckedListBox = "CheckedListBox";
            public const string DropDown = "DropDown";
            public const string Numeric = "Numeric";
            public const string Slider = "Slider";
            public const string InstancePanel = "InstancePanel";
            public const string FilePicker = "FilePicker";
            public const string FolderPicker = "FolderPicker";
            public const string ColorPicker = "ColorPicker";
            public const string VectorControl = "VectorControl";
            public const string Button = "Button";
        }

        /// <summary>
        /// Indexer assignment replaces any existing mapping: registering
        /// typeof(ValueState&lt;bool&gt;) with Property.Slider turns its CheckBox default into
        /// Slider. A null stateType throws ArgumentNullException.
        /// </summary>
        public static void Register(Type stateType, string id)
        {
            m_dict[stateType] = id;
        }

        public static string GetIdForStateType(Type stateType)
        {
            if (!m_dict.ContainsKey(stateType))
            {
                // An unmapped type yields string.Empty rather than null, so callers test for an
                // empty id.
                return string.Empty;
            }

            return m_dict[stateType];
        }

        private static void InitDefaultControls()
        {
            // All integral and floating-point value states, plus decimal, map to Numeric. bool
            // maps to CheckBox, char and StringState to TextBox, Fraction, V2i and V2d to Label,
            // V3f and V3d to VectorControl, C4b to ColorPicker, and EditableInstance to
            // InstancePanel. Ids such as Slider or ListBox get no default and appear only through
            // Register.
            m_dict = new Dictionary<Type, string>
                     {
                         { typeof(ValueState<sbyte>),        Property.Numeric },
                         { typeof(ValueState<short>),        Property.Numeric },
                         { typeof(ValueState<int>),          Property.Numeric },
                         { typeof(ValueState<long>),         Property.Numeric },
                         { typeof(ValueState<byte>),         Property.Numeric },
                         { typeof(ValueState<ushort>),       Property.Numeric },
                         { typeof(ValueState<uint>),         Property.Numeric },
                         { typeof(ValueState<ulong>),        Property.Numeric },
                         { typeof(ValueState<float>),        Property.Numeric },
                         { typeof(ValueState<double>),       Property.Numeric },
                         { typeof(ValueState<decimal>),      Property.Numeric },
                         { typeof(ValueState<bool>),         Property.CheckBox },
                         { typeof(ValueState<char>),         Property.TextBox },
                         { typeof(StringState),              Property.TextBox },
                         { typeof(ValueState<Fraction>),     Property.Label },
                         { typeof(ValueState<V2i>),          Property.Label },
                         { typeof(ValueState<V2d>),          Property.Label },
                         { typeof(ValueState<V3f>),          Property.VectorControl },
                         { typeof(ValueState<V3d>),          Property.VectorControl },
                         { typeof(ValueState<C4b>),          Property.ColorPicker },
                         { typeof(EditableInstance),         Property.InstancePanel }
                     };
        }
    }
}
