/*
 * Wraps a tag collection as a state value, with a generation counter that increases on each
 * effective change and a Changed event raised at the same time. The setters and SetFrom compare
 * first and do nothing when the tags are equal. Otherwise they store a fresh copy of the incoming
 * values, so the state does not share the caller's Tags object; only the Tags constructor stores
 * the given object. The in-place operators rely on the underlying Tags reporting whether it
 * changed. Equality and hashing use only the tags, and the field coders serialize the tags and the
 * generation.
 */
namespace Jallador.State
{
    using System;
    using System.Collections.Generic;
    using Jallador.Algodat;
    using Jallador.Runtime;

    public class TagsState : IStateValue, IState, IGenerational, IFieldCodeable, IEquatable<TagsState>
    {
        protected Tags m_value;
        /// <summary>
        /// Increases once per effective change. It is ignored by Equals and left unchanged by Init.
        /// </summary>
        protected int m_generation;

        public TagsState()
        {
            m_value = new Tags();
        }

        /// <summary>
        /// Stores the given object without copying, so later edits to it show through this state.
        /// </summary>
        public TagsState(Tags value)
        {
            m_value = value;
        }

        #region IStateValue

        public event EventHandler<StateChangedEventArgs> Changed;

        /// <summary>
        /// The clone copies the tag values, starts at generation 0 and has no Changed handlers.
        /// </summary>
        public IState DeepClone()
        {
            var tags = new Tags(m_value.Values);
            return new TagsState(tags);
        }

        public void SetFrom(IState other, bool fireChanged = true)
        {
            // Throws InvalidCastException when other is not a TagsState.
            var tags = ((TagsState)other).m_value;

            // Equal tags leave the value, the generation and the event untouched.
            if (m_value.Equals(tags)) return;

            m_value = new Tags(tags.Values);
            m_generation++;

            if (fireChanged && Changed != null)
                Changed(this, new StateChangedEventArgs(this));
        }

        /// <summary>
        /// Implicit create new Tags object with copied tag values.
        /// </summary>
        public T GetValueCopy<T>()
        {
            // Returns a new Tags on each call. A T that Tags cannot be cast to makes the cast
            // throw.
            var nt = new Tags(m_value.Values);
            return (T)(object)nt;
        }

        /// <summary>
        /// Takes and sets only tag VALUES from other Tags object.
        /// Creates and sets new tags object.
        /// </summary>
        public void SetValueCopy<T>(T value)
        {
            // Null, or any value that is not a Tags, throws.
            var tags = value as Tags;
            if (tags == null)
                throw new System.InvalidCastException();

            SetValue(tags, true);
        }

        /// <summary>
        /// With fireChanged false the copy and the generation increase still happen; only the event
        /// is suppressed.
        /// </summary>
        public void SetValueCopy<T>(T value, bool fireChanged)
        {
            var tags = value as Tags;
            if (tags == null)
                throw new System.InvalidCastException();

            SetValue(tags, fireChanged);
        }

        public bool ValueEquals(object value)
        {
            // A value that is not a Tags becomes null before the comparison.
            var x = value as Tags;
            return m_value.Equals(x);
        }

        public int Generation
            { get { return m_generation; } }

        #endregion

        #region Implementation

        void SetValue(Tags value, bool fireChanged)
        {
            if (m_value.Equals(value))
                return;

            m_value = new Tags(value.Values);
            m_generation++;

            if (fireChanged && Changed != null)
                Changed(this, new StateChangedEventArgs(this));
        }

        /// <summary>
        /// Used after in-place edits, which unlike SetValue have already changed m_value.
        /// </summary>
        void Update()
        {
            m_generation++;

            var handler = Changed;
            if (handler != null)
                handler(this, new StateChangedEventArgs(this));
        }

        #endregion

        #region Operators

        public void Set(IEnumerable<string> tags)
        {
            if (m_value.Set(tags))
                this.Update();
        }

        public void Add(string tag)
        {
            if (m_value.Add(tag))
                this.Update();
        }

        public void Remove(string tag)
        {
            if (m_value.Remove(tag))
                this.Update();
        }

        public void Add(IEnumerable<string> tags)
        {
            if (m_value.Add(tags))
                this.Update();
        }

        public void Remove(IEnumerable<string> tags)
        {
            var removed = false;
            // The input is copied to a list before removing. The |= operator does not
            // short-circuit, so every tag is removed even after the first success.
            foreach (var tag in new List<string>(tags))
                removed |= m_value.Remove(tag);
            // Update runs at most once, however many tags were removed.
            if (removed)
                this.Update();
        }

        public void Clear()
        {
            if (m_value.Clear())
                this.Update();
        }

        #endregion

        #region Properties

        public IEnumerable<string> Values
        {
            get { return m_value.Values; }
            // Assigning Values goes through Set, so it counts as one change only when the tags
            // differ.
            set { this.Set(value); }
        }

        public string Formatted
        {
            get { return Tags.Format(m_value.Values); }
            // The text is parsed by Tags.Parse and replaces the tags through Set.
            set { this.Set(Tags.Parse(value)); }
        }

        #endregion

        #region Query

        public bool ContainsTag(string tag)
        {
            return m_value.ContainsTag(tag);
        }

        #endregion

        /// <summary>
        /// Copies the tags without changing the generation or raising Changed; the cast throws for
        /// a non-Tags value.
        /// </summary>
        public void Init(object value)
        {
            var tags = (Tags)value;

            m_value = new Tags(tags.Values);
        }

        #region IEquatable

        public override int GetHashCode()
        {
            return m_value.GetHashCode();
        }

        public override bool Equals(object other)
        {
            var s = other as TagsState;
            return s == null ? false : Equals(s);
        }

        public bool Equals(TagsState other)
        {
            // If parameter is null, return false.
            if (object.ReferenceEquals(other, null))
                return false;

            // The generation is deliberately left out, so two states with the same tags are equal
            // whatever their history.
            if (!this.m_value.Equals(other.m_value))
                return false;

            return true;
        }

        #endregion

        #region FieldCodeable

        /// <summary>
        /// The ids 0 and 1 identify the coded fields, and each field is coded by reference, so the
        /// same coder both writes and reads it.
        /// </summary>
        public IEnumerable<FieldCoder> GetFieldCoders()
        {
            yield return new FieldCoder(0, "Value",
                (c, o) => c.Code(ref ((TagsState)o).m_value));
            yield return new FieldCoder(1, "Generation",
                (c, o) => c.Code(ref ((TagsState)o).m_generation));
        }

        #endregion
    }
}
