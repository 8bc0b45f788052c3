/*
 * Serialises object graphs to a stream, writing each value as a tag byte plus payload, with types
 * named only on first use. Write chooses the tag and decides whether a reference-type object was
 * already coded. WritePayload handles each tag and WriteContent lays out arrays, lists,
 * dictionaries and objects field by field. Both recurse through Write. The object and type tables
 * persist for the whole life of the coder, so values coded by successive Code calls share
 * references and type indices.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Tag = Jallador.Runtime.BinaryCoding.Tag;

namespace Jallador.Runtime
{
    /// <summary>
    /// Writes values to a stream in the format of <see cref="BinaryCoding"/>, each with its
    /// runtime type, so that a <see cref="BinaryReadingCoder"/> rebuilds the same object graph.
    /// The stream stays open; Dispose flushes it.
    /// </summary>
    public sealed class BinaryWritingCoder : ICoder, IDisposable
    {
        private readonly BinaryWriter m_writer;
        /// <summary>
        /// Keys compare by identity, so two equal but distinct objects are both written in full.
        /// The value is the object's number, assigned in the order first seen.
        /// </summary>
        private readonly Dictionary<object, int> m_objects = new Dictionary<object, int>(BinaryCoding.ReferenceComparer.Instance);
        /// <summary>
        /// Maps each type already written to its index; the index is the count before adding, so
        /// types are numbered 0, 1, 2 and so on.
        /// </summary>
        private readonly Dictionary<Type, int> m_types = new Dictionary<Type, int>();

        /// <summary>
        /// A coder writing to the given stream.
        /// </summary>
        public BinaryWritingCoder(Stream stream)
        {
            // The third argument leaves the stream open. Strings are written length-prefixed in
            // UTF-8.
            m_writer = new BinaryWriter(stream, Encoding.UTF8, true);
        }

        #region ICoder Members

        /// <summary>
        /// Writes the value with its runtime type (null allowed).
        /// </summary>
        public void Code<T>(ref T value)
        {
            // The ref is only read. The value is tagged by its runtime type, not by T.
            Write(value);
        }

        /// <summary>
        /// Writes the list (null allowed).
        /// </summary>
        public void Code<T>(ref List<T> value)
        {
            Write(value);
        }

        #endregion

        /// <summary>
        /// Flushes the written data; the stream stays open.
        /// </summary>
        public void Dispose()
        {
            m_writer.Flush();
            // Disposing the writer does not close the stream, because it was opened with
            // leaveOpen.
            m_writer.Dispose();
        }

        #region Writing

        private void Write(object value)
        {
            var tag = BinaryCoding.TagOf(value);
            // Strings and other primitives carry their own tags and are never numbered. Boxed
            // structs are coded in full each time, since each boxing has its own identity.
            if (tag == Tag.Object && !value.GetType().IsValueType)
            {
                int index;
                if (m_objects.TryGetValue(value, out index))
                {
                    m_writer.Write((byte)Tag.Reference);
                    m_writer.Write(index);
                    return;
                }
                // Numbering happens before the content is written, so a cycle back to this object
                // becomes a Reference. For example, an object whose field points to itself gets 0,
                // and that field is then written as tag 20 followed by 0.
                m_objects.Add(value, m_objects.Count);
            }
            m_writer.Write((byte)tag);
            WritePayload(tag, value);
        }

        private void WritePayload(Tag tag, object value)
        {
            switch (tag)
            {
                case Tag.Null: break;
                case Tag.Boolean: m_writer.Write((bool)value); break;
                case Tag.Char: m_writer.Write((char)value); break;
                case Tag.SByte: m_writer.Write((sbyte)value); break;
                case Tag.Byte: m_writer.Write((byte)value); break;
                case Tag.Int16: m_writer.Write((short)value); break;
                case Tag.UInt16: m_writer.Write((ushort)value); break;
                case Tag.Int32: m_writer.Write((int)value); break;
                case Tag.UInt32: m_writer.Write((uint)value); break;
                case Tag.Int64: m_writer.Write((long)value); break;
                case Tag.UInt64: m_writer.Write((ulong)value); break;
                case Tag.Single: m_writer.Write((float)value); break;
                case Tag.Double: m_writer.Write((double)value); break;
                case Tag.Decimal: m_writer.Write((decimal)value); break;
                case Tag.DateTime: m_writer.Write(((DateTime)value).ToBinary()); break;
                case Tag.String: m_writer.Write((string)value); break;
                case Tag.Guid: m_writer.Write(((Guid)value).ToByteArray()); break;
                case Tag.TimeSpan: m_writer.Write(((TimeSpan)value).Ticks); break;
                case Tag.Type: WriteType((Type)value); break;
                case Tag.Symbol: m_writer.Write(value.ToString()); break;
                case Tag.Enum:
                    var enumType = value.GetType();
                    WriteType(enumType);
                    // GetTypeCode of an enum yields its underlying type's code. So an enum based
                    // on byte writes its type and then one untagged byte.
                    WritePayload((Tag)Type.GetTypeCode(enumType), Convert.ChangeType(value, Enum.GetUnderlyingType(enumType)));
                    break;
                case Tag.Object:
                    WriteType(value.GetType());
                    WriteContent(value);
                    break;
                default: throw new NotSupportedException("Cannot code " + tag);
            }
        }

        private void WriteContent(object value)
        {
            var type = value.GetType();
            switch (BinaryCoding.KindOf(type))
            {
                case BinaryCoding.Kind.Array:
                case BinaryCoding.Kind.List:
                    var list = (IList)value;
                    m_writer.Write(list.Count);
                    // Arrays and lists are both handled through IList. A byte[] writes its count
                    // and then the raw bytes in one block instead of a tag per element.
                    if (value is byte[]) m_writer.Write((byte[])value);
                    else foreach (var item in list) Write(item);
                    break;
                case BinaryCoding.Kind.Dictionary:
                    var dictionary = (IDictionary)value;
                    m_writer.Write(dictionary.Count);
                    foreach (DictionaryEntry entry in dictionary)
                    {
                        Write(entry.Key);
                        Write(entry.Value);
                    }
                    break;
                case BinaryCoding.Kind.FieldCodeable:
                    // Each field coder calls back into this coder's Code methods, so its values go
                    // through Write too.
                    foreach (var coder in ((IFieldCodeable)value).GetFieldCoders()) coder.Code(this, value);
                    break;
                case BinaryCoding.Kind.Fields:
                    // The field order follows FieldsOf: the type's own fields first, then those of
                    // its bases.
                    foreach (var field in BinaryCoding.FieldsOf(type)) Write(field.GetValue(value));
                    break;
            }
        }

        private void WriteType(Type type)
        {
            int index;
            if (m_types.TryGetValue(type, out index))
            {
                // A type seen before costs only its index.
                m_writer.Write(index);
                return;
            }
            index = m_types.Count;
            m_types.Add(type, index);
            m_writer.Write(index);
            // The name follows the index only on first use. A repeated type writes just the index,
            // for example 0 for the first type coded.
            m_writer.Write(type.AssemblyQualifiedName);
        }

        #endregion
    }
}
