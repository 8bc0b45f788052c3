using System;

namespace Jallador.Math
{
    /// <summary>
    /// A read-only value whose getter a BeforeGet handler can override (a computed, "virtual" value).
    /// </summary>
    public class GetValue<T> : IGettableValue<T>
    {
        /// <summary>Raised on each read; setting e.Override makes the getter return e.Value.</summary>
        public event EventHandler<ValueEventArgs<T>> BeforeGet;

        /// <summary>The override of a BeforeGet handler, else default(T).</summary>
        public T Val
        {
            get
            {
                // Read once so the null check and the call see the same handlers.
                var handler = BeforeGet;
                if (handler == null) return default(T);
                var e = new ValueEventArgs<T>(default(T));
                handler(this, e);
                // All handlers share one e, so the last one to set Override decides the result.
                return e.Override ? e.Value : default(T);
            }
        }
    }
}
