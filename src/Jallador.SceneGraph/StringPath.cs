/*
 * Value types used to key instances during traversal. StringPath tracks the current slash-joined
 * path as a stack of (full path, Symbol) pairs, with the top symbol cached in LastPath.
 * InstanceKey pairs an instance name with a path symbol and precomputes its hash, ShortInstanceKey
 * pairs a type name with an instance name, and InstanceValue holds a rule with two counters.
 */
using System;
using System.Linq;
using Jallador.Runtime;
using System.Collections.Generic;

namespace Jallador.SceneGraph
{
    /// <summary>
    /// The stack is a reference, so copies of a StringPath share one stack but each keeps its own
    /// LastPath, and pushing through one copy leaves the other's LastPath stale;
    /// default(StringPath) has no stack and fails on Push.
    /// </summary>
    public struct StringPath : IEquatable<StringPath>
    {
        /// <summary>
        /// Mapping from theDirName to the full path for easy pushing & popping of current path.
        /// </summary>
        public Stack<Tup<string, Symbol>> PathStack;

        /// <summary>
        /// The symbol of the current path. This is only maintained and used for performance reasons.
        /// </summary>
        public Symbol LastPath;

        #region Constructors

        public StringPath(IEnumerable<string> components)
        {
            PathStack = new Stack<Tup<string, Symbol>>();
            LastPath = Symbol.Empty;
            foreach (var c in components) Push(c);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Builds a new stack on every read, so callers never share one empty path's stack.
        /// </summary>
        public static StringPath Empty { get { return new StringPath(Enumerable.Empty<string>()); } }

        public void Push(string component)
        {
            // Joins onto the full path on top, not the bare component: pushing a then b stores a
            // and a/b, and LastPath becomes the symbol of a/b.
            var p = PathStack.Count > 0 ? PathStack.Peek().E0 + '/' + component : component;
            Symbol s = Symbol.Create(p);
            PathStack.Push(Tup.Create(p, s));
            LastPath = s;
        }

        public void Pop()
        {
            PathStack.Pop();
            // Falls back to Symbol.Empty when the last component is popped; popping an empty path
            // throws from Stack.
            LastPath = PathStack.Count > 0 ? PathStack.Peek().E1 : Symbol.Empty;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (!(obj is StringPath)) return false;
            return Equals((StringPath)obj);
        }

        public override int GetHashCode()
        {
            // Equality and hashing use only the hash code of the current full path's symbol, so
            // the stacked prefixes play no part.
            return LastPath.HashCode;
        }

        public bool Equals(StringPath other)
        {
            return LastPath.HashCode == other.LastPath.HashCode;
        }

        #endregion
    }
	
/// <summary>
	/// A ShortInstanceKey is tuple of instanceName and typeName, providing an lightweight way of identifiying an instance
	/// </summary>
	public struct ShortInstanceKey : IEquatable<ShortInstanceKey>
	{
		public Symbol TypeName;
		public Symbol InstanceName;

		#region Constructors

		public ShortInstanceKey(Symbol typeName, Symbol instanceName)
		{
			TypeName = typeName;
			InstanceName = instanceName;
		}

		#endregion

		#region Overrides, IEquatable, IComparable
		
		public override int GetHashCode()
		{
			return HashCode.GetCombinedWithDefaultZero(TypeName, InstanceName);
		}
		
		public override bool Equals(object obj)
		{
			if (obj == null) return false;
			if (!(obj is ShortInstanceKey)) return false;
			return Equals((ShortInstanceKey)obj);
		}

		public bool Equals(ShortInstanceKey other)
		{
			if (object.ReferenceEquals(other, null)) return false;

			if (!TypeName.Equals(other.TypeName)) return false;
			if (!InstanceName.Equals(other.InstanceName)) return false;
			
			return true;
		}

        #endregion

        #region Operators

        public static bool operator ==(ShortInstanceKey one, ShortInstanceKey two)
		{
			if (object.ReferenceEquals(one, two)) return true;
			if (object.ReferenceEquals(one, null)) return false;
			if (object.ReferenceEquals(two, null)) return false;
			
			return one.Equals(two);
		}

		public static bool operator !=(ShortInstanceKey one, ShortInstanceKey two)
		{
			if (object.ReferenceEquals(one, two)) return false;
			if (object.ReferenceEquals(one, null)) return true;
			if (object.ReferenceEquals(two, null)) return true;
			
			return !one.Equals(two);
		}

		#endregion
	}

	/// <summary>
	/// An InstanceValue is an object with various properties coupled to an instance key...
	/// </summary>
	public class InstanceValue
	{
		public IRule Rule;
		public long OperationId;
		public long ReferenceCount;
    }

	public struct InstanceKey : IEquatable<InstanceKey>
	{
		private Symbol m_instanceNameAsSymbol;
		private Symbol m_pathAsSymbol;
		/// <summary>
		/// Computed once in the constructor so dictionary lookups do not re-hash both symbols.
		/// </summary>
		private int m_hashCode;

		public InstanceKey(Symbol instanceNameAsSymbol, Symbol pathAsSymbol)
		{
			m_instanceNameAsSymbol = instanceNameAsSymbol;
			m_pathAsSymbol = pathAsSymbol;
			m_hashCode = HashCode.GetCombined(instanceNameAsSymbol.GetHashCode(), pathAsSymbol.GetHashCode());
		}

		public override bool Equals(object obj)
		{
			if (obj == null) return false;
			if (!(obj is InstanceKey)) return false;
			return Equals((InstanceKey)obj);
		}

		public override int GetHashCode()
		{
			return m_hashCode;
		}

		public bool Equals(InstanceKey other)
		{
			// Compares the symbols' hash codes rather than the symbols themselves.
			return	m_instanceNameAsSymbol.HashCode == other.m_instanceNameAsSymbol.HashCode &&
					m_pathAsSymbol.HashCode == other.m_pathAsSymbol.HashCode;
		}

    }
}
