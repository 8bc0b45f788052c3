/*
 * Builds queue commands that animate a Value<T> between two values over a given number of seconds.
 * Every overload fills in defaults and forwards until the one taking gettable from and to values
 * is reached. The defaults are no looping or mirroring, a null mapping and interpolator,
 * WorldTime.Time as the clock and a stop predicate that is always false. The returned Cmd creates
 * a ValueAnimator only when executed, connects its interpolant to the target and, once the
 * animator finishes, disconnects it and raises the command's own Finished event.
 */
using System;
using Jallador.Math;

namespace Jallador.Rendering
{
    public static class ValueCommandExtensions
    {
        /// <param name="target"></param>
        /// <param name="from">The starting point.</param>
        /// <param name="to">The end point.</param>
        /// <param name="seconds">The time in seconds which should be taken for the animation.</param>
        public static Jallador.Runtime.ICommand AnimateValueCmd<T>(this Value<T> target, T from, T to, double seconds)
        {
            // Eight arguments resolve to the overload below that adds the always-false stop
            // predicate.
            return target.AnimateValueCmd<T>(from, to, seconds, false, false, null, null, WorldTime.Time);
        }
        public static Jallador.Runtime.ICommand AnimateValueCmd<T>(this Value<T> target, T from, T to, double seconds, bool loop, bool mirror)
        {
            return target.AnimateValueCmd<T>(from, to, seconds, loop, mirror, null, null, WorldTime.Time);
        }
        /// <summary>
        /// Mapping and interpolator overloads differ only in delegate type, so a lambda argument
        /// selects one by its parameter count.
        /// </summary>
        public static Jallador.Runtime.ICommand AnimateValueCmd<T>(this Value<T> target, T from, T to, double seconds, Func<double, double> mapping)
        {
            return target.AnimateValueCmd<T>(from, to, seconds, false, false, mapping, null, WorldTime.Time);
        }
        public static Jallador.Runtime.ICommand AnimateValueCmd<T>(this Value<T> target, T from, T to, double seconds, Func<double, double> mapping, Func<bool> stopPredicate)
        {
            // Passing the stop predicate as the tenth argument reaches the full overload directly,
            // without the default predicate.
            return target.AnimateValueCmd<T>(from, to, seconds, false, false, mapping, null, WorldTime.Time, stopPredicate);
        }
        public static Jallador.Runtime.ICommand AnimateValueCmd<T>(this Value<T> target, T from, T to, double seconds, bool loop, bool mirror, Func<double, double> mapping)
        {
            return target.AnimateValueCmd<T>(from, to, seconds, loop, mirror, mapping, null, WorldTime.Time);
        }
        public static Jallador.Runtime.ICommand AnimateValueCmd<T>(this Value<T> target, T from, T to, double seconds, Func<T, T, double, T> interpolator)
        {
            return target.AnimateValueCmd<T>(from, to, seconds, false, false, null, interpolator, WorldTime.Time);
        }
        public static Jallador.Runtime.ICommand AnimateValueCmd<T>(this Value<T> target, T from, T to, double seconds, bool loop, bool mirror, Func<T, T, double, T> interpolator)
        {
            return target.AnimateValueCmd<T>(from, to, seconds, loop, mirror, null, interpolator, WorldTime.Time);
        }
        public static Jallador.Runtime.ICommand AnimateValueCmd<T>(this Value<T> target, T from, T to, double seconds, bool loop, bool mirror, Func<double, double> mapping, Func<T, T, double, T> interpolator)
        {
            return target.AnimateValueCmd<T>(from, to, seconds, loop, mirror, mapping, interpolator, WorldTime.Time);
        }
        /// <summary>
        /// The IValue&lt;double&gt; overloads replace WorldTime.Time with a caller-supplied clock;
        /// all other defaults match the overloads above.
        /// </summary>
        public static Jallador.Runtime.ICommand AnimateValueCmd<T>(this Value<T> target, T from, T to, double seconds, IValue<double> timeSource)
        {
            return target.AnimateValueCmd<T>(from, to, seconds, false, false, null, null, timeSource);
        }
        public static Jallador.Runtime.ICommand AnimateValueCmd<T>(this Value<T> target, T from, T to, double seconds, bool loop, bool mirror, IValue<double> timeSource)
        {
            return target.AnimateValueCmd<T>(from, to, seconds, loop, mirror, null, null, timeSource);
        }
        public static Jallador.Runtime.ICommand AnimateValueCmd<T>(this Value<T> target, T from, T to, double seconds, Func<double, double> mapping, IValue<double> timeSource)
        {
            return target.AnimateValueCmd<T>(from, to, seconds, false, false, mapping, null, timeSource);
        }
        public static Jallador.Runtime.ICommand AnimateValueCmd<T>(this Value<T> target, T from, T to, double seconds, bool loop, bool mirror, Func<double, double> mapping, IValue<double> timeSource)
        {
            return target.AnimateValueCmd<T>(from, to, seconds, loop, mirror, mapping, null, timeSource);
        }
        public static Jallador.Runtime.ICommand AnimateValueCmd<T>(this Value<T> target, T from, T to, double seconds, Func<T, T, double, T> interpolator, IValue<double> timeSource)
        {
            return target.AnimateValueCmd<T>(from, to, seconds, false, false, null, interpolator, timeSource);
        }
        public static Jallador.Runtime.ICommand AnimateValueCmd<T>(this Value<T> target, T from, T to, double seconds, bool loop, bool mirror, Func<T, T, double, T> interpolator, IValue<double> timeSource)
        {
            return target.AnimateValueCmd<T>(from, to, seconds, loop, mirror, null, interpolator, timeSource);
        }


        public static Jallador.Runtime.ICommand AnimateValueCmd<T>(this Value<T> target, T from, T to, double seconds, bool loop, bool mirror, Func<double, double> mapping, Func<T, T, double, T> interpolator, IValue<double> timeSource)
        {
            // The default predicate never requests a stop.
            return target.AnimateValueCmd<T>(from, to, seconds, loop, mirror, mapping, interpolator, timeSource, () => false);
        }

		public static Jallador.Runtime.ICommand AnimateValueCmd<T>(this Value<T> target, T from, T to, double seconds, Func<double, double> mapping, Func<bool> stopPredicate, IValue<double> timeSource)
		{
			return target.AnimateValueCmd<T>(from, to, seconds, false, false, mapping, null, timeSource, stopPredicate);
		}

        /// <summary>
        /// Gettable sources are passed through as given rather than wrapped, unlike the overloads
        /// taking plain T values.
        /// </summary>
        public static Jallador.Runtime.ICommand AnimateValueCmd<T>(this Value<T> target, IGettableValue<T> from, IGettableValue<T> to, double seconds, Func<double, double> mapping, Func<bool> stopPredicate, IValue<double> timeSource)
        {
            return target.AnimateValueCmd<T>(from, to, seconds, false, false, mapping, null, timeSource, stopPredicate);
        }
		
		public static Jallador.Runtime.ICommand AnimateValueCmd<T>(this Value<T> target, T from, T to, double seconds, bool loop, bool mirror, Func<double, double> mapping, Func<T, T, double, T> interpolator, IValue<double> timeSource, Func<bool> stopPredicate)
		{
			// Each endpoint is wrapped in its own new Value<T>, so the animator reads the values
			// passed here.
			return target.AnimateValueCmd<T>(new Value<T>(from), new Value<T>(to), seconds, loop, mirror, mapping, interpolator, timeSource, stopPredicate);
		}

        public static Jallador.Runtime.ICommand AnimateValueCmd<T>(this Value<T> target, IGettableValue<T> from, IGettableValue<T> to, double seconds, bool loop, bool mirror, Func<double, double> mapping, Func<T, T, double, T> interpolator, IValue<double> timeSource, Func<bool> stopPredicate)
		{
			// cmd is captured by the Finished handler below, so the forwarded event reaches
			// subscribers of the returned command.
			var cmd = new Jallador.Runtime.Cmd();
			cmd.Command = (sender) =>
				{
					// A new animator is built every time the command runs, so running the same
					// command twice connects two animators to the same target.
					var anim = new ValueAnimator<T>(from, to, seconds, mapping, interpolator, stopPredicate, timeSource);
					anim.Loop.Val = loop;
					anim.Mirror.Val = mirror;
					anim.Interpolant.Connect(target);
					anim.Finished += (s, e) => {
						anim.Interpolant.Disconnect(target);
						// Raising cmd.Finished is skipped when nobody has subscribed; sender and
						// arguments are those of the animator's event.
						if(cmd.Finished != null)
						{
							cmd.Finished(s, e);
						}
					};
				};

			return cmd;
		}

    }
}
