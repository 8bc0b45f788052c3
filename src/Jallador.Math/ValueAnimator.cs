using System;

namespace Jallador.Math
{
    /// <summary>
    /// Animates <see cref="Interpolant"/> from a start to an end value over a number of seconds.
    /// It is driven by writes of <see cref="Time"/>: a time source given to the constructor (a
    /// <see cref="Value{T}"/>) is connected to it, otherwise the caller connects one (for example
    /// WorldTime.Time). The first time written is the start. The start value is read once, the end
    /// value at each step (it may move). Without <see cref="Loop"/> the animation ends at the end
    /// value; <see cref="Mirror"/> runs it back again (ping-pong). The stop predicate ends it early.
    /// At the end the time source is disconnected and <see cref="Finished"/> is raised.
    /// </summary>
    public class ValueAnimator<T>
    {
        private T m_from;
        private IGettableValue<T> m_to;
        private double m_seconds;
        private Func<double, double> m_mapping;
        private Func<T, T, double, T> m_interpolator;
        private Func<bool> m_stop;
        private Value<double> m_timeSource;
        /// <summary>
        /// NaN marks that no time has been written yet; the first write handled by OnTime becomes
        /// the start time.
        /// </summary>
        private double m_t0 = double.NaN;
        private bool m_finished;

        private Value<T> m_interpolant;
        private Value<double> m_time = new Value<double>();
        private Value<bool> m_loop = new Value<bool>(false);
        private Value<bool> m_mirror = new Value<bool>(false);

        /// <summary>Raised once when the animation ends or is stopped.</summary>
        public event EventHandler Finished;

        /// <summary>Animates from from to to; the caller drives <see cref="Time"/>.</summary>
        public ValueAnimator(IGettableValue<T> from, IGettableValue<T> to, double seconds, Func<double, double> mapping, Func<bool> stop)
            : this(from, to, seconds, mapping, null, stop, null)
        {
        }

        /// <summary>Animates from from to to, driven by timeSource.</summary>
        public ValueAnimator(T from, T to, double seconds, Func<double, double> mapping, Func<bool> stop, IValue<double> timeSource)
            : this(new Value<T>(from), new Value<T>(to), seconds, mapping, null, stop, timeSource)
        {
        }

        /// <summary>Animates from from to to; the caller drives <see cref="Time"/>.</summary>
        public ValueAnimator(T from, T to, double seconds, Func<double, double> mapping)
            : this(new Value<T>(from), new Value<T>(to), seconds, mapping, null, null, null)
        {
        }

        /// <summary>
        /// Animates from from to to in seconds. mapping maps the elapsed fraction (null: linear);
        /// interpolator blends the values (null: linear for double and V3d, else a jump at the end);
        /// stop, if true, ends the animation; timeSource, if a Value&lt;double&gt;, drives it.
        /// </summary>
        public ValueAnimator(IGettableValue<T> from, IGettableValue<T> to, double seconds, Func<double, double> mapping, Func<T, T, double, T> interpolator, Func<bool> stop, IValue<double> timeSource)
        {
            // The start value is read only here, so later changes to from are not seen. to is kept
            // and read again on every step.
            m_from = from.Val;
            m_to = to;
            m_seconds = seconds;
            m_mapping = mapping;
            // A null interpolator is replaced once, here, by the default chosen from T.
            m_interpolator = interpolator ?? DefaultInterpolator();
            m_stop = stop;
            m_interpolant = new Value<T>(m_from);
            // OnTime is attached before the source is connected, so the source's writes to Time
            // reach it.
            m_time.AfterSet += OnTime;
            // Only a Value<double> is connected. For any other IValue<double>, or null, the caller
            // has to write Time.
            m_timeSource = timeSource as Value<double>;
            if (m_timeSource != null) m_timeSource.Connect(m_time);
        }

        #region Properties

        /// <summary>The animated value.</summary>
        public Value<T> Interpolant { get { return m_interpolant; } }

        /// <summary>The clock; each write advances the animation.</summary>
        public Value<double> Time { get { return m_time; } }

        /// <summary>Start again after the end instead of finishing.</summary>
        public Value<bool> Loop { get { return m_loop; } }

        /// <summary>Run back to the start value after reaching the end value.</summary>
        public Value<bool> Mirror { get { return m_mirror; } }

        #endregion

        private void OnTime(object sender, ValueEventArgs<double> e)
        {
            if (m_finished) return;
            // The stop predicate is checked before the start time is taken. Stopping leaves
            // Interpolant at its last value.
            if (m_stop != null && m_stop()) { Finish(); return; }
            if (double.IsNaN(m_t0)) m_t0 = e.Value;

            // span is the fraction range of one run: 1 for one way, 2 for there and back.
            double span = m_mirror.Val ? 2.0 : 1.0;
            // With seconds <= 0 the fraction jumps straight to span, and the next line ends the
            // animation on the first tick even when Loop is set.
            double u = m_seconds > 0 ? (e.Value - m_t0) / m_seconds : span;
            // The animation only ends at or past span when it is not looping. Looping wraps u with
            // the modulo instead.
            bool end = u >= span && (!m_loop.Val || m_seconds <= 0);
            u = end ? span : u % span;
            // This folds the way back onto [0, 1]. Example: Mirror on, seconds 2 and 3 s elapsed
            // give u 1.5, folded to 0.5, halfway back. Past 4 s without Loop, u is 2, folded to 0,
            // which is the start value.
            if (u > 1.0) u = 2.0 - u;

            // The mapping receives the folded fraction, and the interpolator receives the
            // mapping's result.
            m_interpolant.Val = m_interpolator(m_from, m_to.Val, m_mapping != null ? m_mapping(u) : u);
            // Interpolant already holds its final value when Finished is raised.
            if (end) Finish();
        }

        private void Finish()
        {
            // Set first, so a write to Time from a Finished handler does nothing, and Finished is
            // raised only once.
            m_finished = true;
            m_time.AfterSet -= OnTime;
            if (m_timeSource != null) m_timeSource.Disconnect(m_time);
            if (Finished != null) Finished(this, EventArgs.Empty);
        }

        private static Func<T, T, double, T> DefaultInterpolator()
        {
            if (typeof(T) == typeof(double))
                return (Func<T, T, double, T>)(object)new Func<double, double, double, double>((a, b, t) => Fun.Lerp(t, a, b));
            if (typeof(T) == typeof(V3d))
                return (Func<T, T, double, T>)(object)new Func<V3d, V3d, double, V3d>((a, b, t) => Fun.Lerp(t, a, b));
            // For other types the start value is held until the fraction given to the interpolator
            // reaches 1, and then the end value is used.
            return (a, b, t) => t < 1.0 ? a : b;
        }
    }
}
