using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Jallador.Runtime
{
    /// <summary>
    /// The format shared by <see cref="BinaryWritingCoder"/> and <see cref="BinaryReadingCoder"/>.
    /// Every value is a <see cref="Tag"/> byte followed by its payload; the tag names the runtime
    /// type, so a value declared as an interface, a base class or object comes back as it was.
    /// <code>
    /// Null                            (nothing)
    /// Boolean .. String               the value (BinaryWriter form; DateTime as ToBinary)
    /// Guid, TimeSpan                  16 bytes, ticks
    /// Enum                            type, then the underlying value (untagged)
    /// Type                            type
    /// Symbol                          its string
    /// Object                          type, then the content by <see cref="Kind"/>
    /// Reference                       int: index of an object already coded (reference types only)
    /// type                            int index into the types coded so far; a new index is
    ///                                 followed by the assembly-qualified name
    /// </code>
    /// Objects of reference type are numbered in the order their Object tag is coded (before their
    /// content, so cycles work), and an object reached again is coded as a Reference.
    /// </summary>
    internal static class BinaryCoding
    {
        /// <summary>
        /// The tag byte before each value. The primitive tags equal their <see cref="TypeCode"/>.
        /// </summary>
        internal enum Tag : byte
        {
            Null = 0, Object = 1,
            Boolean = 3, Char, SByte, Byte, Int16, UInt16, Int32, UInt32, Int64, UInt64, Single, Double, Decimal, DateTime,
            String = 18,
            Reference = 20, Enum, Guid, TimeSpan, Type, Symbol
        }

        /// <summary>
        /// How the content of an Object is coded.
        /// </summary>
        internal enum Kind
        {
            /// <summary>Count, then the elements (byte[]: the raw bytes).</summary>
            Array,
            /// <summary>List&lt;T&gt;: count, then the elements.</summary>
            List,
            /// <summary>Dictionary&lt;K,V&gt;: count, then key and value of each entry.</summary>
            Dictionary,
            /// <summary>The object's own field coders, in enumeration order.</summary>
            FieldCodeable,
            /// <summary>Every instance field (of the class and its bases), except [NonSerialized] and delegates.</summary>
            Fields
        }

        private static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

        internal static Tag TagOf(object value)
        {
            if (value == null) return Tag.Null;
            var type = value.GetType();
            if (type.IsEnum) return Tag.Enum;
            var code = Type.GetTypeCode(type);
            if (code != TypeCode.Object) return (Tag)code;
            if (value is Guid) return Tag.Guid;
            if (value is TimeSpan) return Tag.TimeSpan;
            if (value is Type) return Tag.Type;
            if (value is Symbol) return Tag.Symbol;
            return Tag.Object;
        }

        internal static Kind KindOf(Type type)
        {
            if (type.IsArray)
            {
                if (type.GetArrayRank() != 1) throw new NotSupportedException("Only one-dimensional arrays are coded: " + type);
                return Kind.Array;
            }
            if (type.IsGenericType)
            {
                var definition = type.GetGenericTypeDefinition();
                if (definition == typeof(List<>)) return Kind.List;
                if (definition == typeof(Dictionary<,>)) return Kind.Dictionary;
            }
            return typeof(IFieldCodeable).IsAssignableFrom(type) ? Kind.FieldCodeable : Kind.Fields;
        }

        /// <summary>
        /// The fields coded for <see cref="Kind.Fields"/>: the type's own first, then its bases'.
        /// </summary>
        internal static FieldInfo[] FieldsOf(Type type)
        {
            lock (s_fields)
            {
                FieldInfo[] fields;
                if (!s_fields.TryGetValue(type, out fields))
                {
                    var list = new List<FieldInfo>();
                    for (var t = type; t != null; t = t.BaseType)
                        foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                            if (!field.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(field.FieldType)) list.Add(field);
                    s_fields[type] = fields = list.ToArray();
                }
                return fields;
            }
        }

        /// <summary>
        /// Compares objects by reference, for the writer's table of coded objects.
        /// </summary>
        internal sealed class ReferenceComparer : IEqualityComparer<object>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();

            public new bool Equals(object a, object b) { return ReferenceEquals(a, b); }

            public int GetHashCode(object o) { return RuntimeHelpers.GetHashCode(o); }
        }
    }
}
