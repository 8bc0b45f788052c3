using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using Tag = Jallador.Runtime.BinaryCoding.Tag;

namespace Jallador.Runtime
{
    /// <summary>
    /// Reads what a <see cref="BinaryWritingCoder"/> wrote: each value is rebuilt with its written
    /// runtime type, an object written twice comes back as one instance, and an object that is
    /// <see cref="IAwakeable"/> is woken once its content is read. The stream stays open. A coder
    /// made with a type filter reads only the types it accepts.
    /// </summary>
    public sealed class BinaryReadingCoder : ICoder, IDisposable
    {
        private readonly BinaryReader m_reader;
        /// <summary>
        /// Objects are kept in the order they were read, so a Reference tag's index finds an object
        /// read earlier. Types are kept likewise, in order of first appearance.
        /// </summary>
        private readonly List<object> m_objects = new List<object>();
        private readonly List<Type> m_types = new List<Type>();
        private readonly Func<Type, bool> m_accept;

        /// <summary>
        /// A coder reading from the given stream.
        /// </summary>
        public BinaryReadingCoder(Stream stream)
        {
            // UTF-8 with leaveOpen true, so disposing this coder leaves the stream open.
            m_reader = new BinaryReader(stream, Encoding.UTF8, true);
        }

        /// <summary>
        /// A coder reading from the given stream that throws on a type the filter does not accept.
        /// </summary>
        public BinaryReadingCoder(Stream stream, Func<Type, bool> accept)
            : this(stream)
        {
            m_accept = accept;
        }

        #region ICoder Members

        /// <summary>
        /// Reads the next value into the reference.
        /// </summary>
        public void Code<T>(ref T value)
        {
            // A value of another type throws InvalidCastException. A written null read into a
            // non-nullable value type throws NullReferenceException.
            value = (T)Read();
        }

        /// <summary>
        /// Reads the next list into the reference.
        /// </summary>
        public void Code<T>(ref List<T> value)
        {
            value = (List<T>)Read();
        }

        #endregion

        /// <summary>
        /// Releases the reader; the stream stays open.
        /// </summary>
        public void Dispose()
        {
            m_reader.Dispose();
        }

        #region Reading

        private object Read()
        {
            var tag = (Tag)m_reader.ReadByte();
            // A Reference tag is followed by an Int32 index into m_objects. An index not yet read
            // throws ArgumentOutOfRangeException.
            return tag == Tag.Reference ? m_objects[m_reader.ReadInt32()] : ReadPayload(tag);
        }

        private object ReadPayload(Tag tag)
        {
            switch (tag)
            {
                case Tag.Null: return null;
                case Tag.Boolean: return m_reader.ReadBoolean();
                case Tag.Char: return m_reader.ReadChar();
                case Tag.SByte: return m_reader.ReadSByte();
                case Tag.Byte: return m_reader.ReadByte();
                case Tag.Int16: return m_reader.ReadInt16();
                case Tag.UInt16: return m_reader.ReadUInt16();
                case Tag.Int32: return m_reader.ReadInt32();
                case Tag.UInt32: return m_reader.ReadUInt32();
                case Tag.Int64: return m_reader.ReadInt64();
                case Tag.UInt64: return m_reader.ReadUInt64();
                case Tag.Single: return m_reader.ReadSingle();
                case Tag.Double: return m_reader.ReadDouble();
                case Tag.Decimal: return m_reader.ReadDecimal();
                case Tag.DateTime: return DateTime.FromBinary(m_reader.ReadInt64());
                case Tag.String: return m_reader.ReadString();
                case Tag.Guid: return new Guid(m_reader.ReadBytes(16));
                case Tag.TimeSpan: return new TimeSpan(m_reader.ReadInt64());
                case Tag.Type: return ReadType();
                case Tag.Symbol: return Symbol.Create(m_reader.ReadString());
                case Tag.Enum:
                    var enumType = ReadType();
                    // The underlying value follows with the tag of the enum's TypeCode, for
                    // example TypeCode.Int32 (9) for an int-based enum. Those Tag values must
                    // therefore equal the TypeCode numbers.
                    return Enum.ToObject(enumType, ReadPayload((Tag)Type.GetTypeCode(enumType)));
                case Tag.Object: return ReadObject(ReadType());
                default: throw new InvalidDataException("Unknown tag " + tag);
            }
        }

        private object ReadObject(Type type)
        {
            var kind = BinaryCoding.KindOf(type);
            // Only arrays, lists and dictionaries carry an Int32 count; other objects use 0.
            int count = kind == BinaryCoding.Kind.Array || kind == BinaryCoding.Kind.List || kind == BinaryCoding.Kind.Dictionary
                ? m_reader.ReadInt32() : 0;
            object obj;
            // A byte[] is read as one block of count bytes, with no tag per element.
            if (type == typeof(byte[])) obj = m_reader.ReadBytes(count);
            else if (kind == BinaryCoding.Kind.Array) obj = Array.CreateInstance(type.GetElementType(), count);
            else obj = Create(type);
            // Registering before the content lets a cycle that refers back here get this very
            // instance. Value types get no number, so nothing can refer to them.
            if (!type.IsValueType) m_objects.Add(obj);  // before the content, as the writer numbers it

            switch (kind)
            {
                case BinaryCoding.Kind.Array:
                    if (type == typeof(byte[])) break;
                    var array = (Array)obj;
                    for (int i = 0; i < count; i++) array.SetValue(Read(), i);
                    break;
                case BinaryCoding.Kind.List:
                    var list = (IList)obj;
                    for (int i = 0; i < count; i++) list.Add(Read());
                    break;
                case BinaryCoding.Kind.Dictionary:
                    var dictionary = (IDictionary)obj;
                    for (int i = 0; i < count; i++)
                    {
                        // Each entry is a key followed by its value. A key read twice makes Add
                        // throw ArgumentException.
                        var key = Read();
                        dictionary.Add(key, Read());
                    }
                    break;
                case BinaryCoding.Kind.FieldCodeable:
                    // Each field coder reads through this coder, in the order GetFieldCoders
                    // yields them.
                    foreach (var coder in ((IFieldCodeable)obj).GetFieldCoders()) coder.Code(this, obj);
                    break;
                case BinaryCoding.Kind.Fields:
                    // Fields are read in the order FieldsOf returns them, which must be the order
                    // they were written.
                    foreach (var field in BinaryCoding.FieldsOf(type)) field.SetValue(obj, Read());
                    break;
            }

            // Awake runs after the object's own content, so inner objects are awake before the
            // outer one. An object reached again through a cycle may be seen before its Awake.
            var awakeable = obj as IAwakeable;
            if (awakeable != null) awakeable.Awake();
            return obj;
        }

        /// <summary>
        /// A new object of the type: from its <see cref="TypeInfo"/> factory if one is registered,
        /// else by its parameterless constructor (public or not), else uninitialised.
        /// </summary>
        private static object Create(Type type)
        {
            // In the uninitialised case no constructor runs, not even field initialisers, so
            // IAwakeable.Awake is where such state can be rebuilt.
            var factory = TypeInfo.FactoryOf(type);
            if (factory != null) return factory();
            if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(type, true);
            return FormatterServices.GetUninitializedObject(type);
        }

        private Type ReadType()
        {
            // An index below the count reuses a type read earlier. Any other index is followed by
            // the type name, and the new type takes the next index, so the filter is checked once
            // per type.
            int index = m_reader.ReadInt32();
            if (index < m_types.Count) return m_types[index];
            var name = m_reader.ReadString();
            // Type.GetType needs an assembly-qualified name for types outside mscorlib and this
            // assembly.
            var type = Type.GetType(name);
            if (type == null) throw new InvalidDataException("Unknown type " + name);
            if (m_accept != null && !m_accept(type)) throw new InvalidDataException("Type not accepted " + name);
            m_types.Add(type);
            return type;
        }

        #endregion
    }
}
