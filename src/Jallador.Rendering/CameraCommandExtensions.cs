/*
 * Builds deferred commands that set or animate camera properties: location, forward, look-at and
 * sky on a ControllableViewTrafo, near and far distance on any ICamera, and width on an
 * OrthoCamera. Most overloads fill in defaults and pass them on to one full overload that calls
 * AnimateValueCmd on the target property. The defaults are the property's current value as the
 * start, a stop predicate that always returns false, WorldTime.Time as the clock and
 * ease-in-ease-out. Plain V3d arguments are wrapped in Value<V3d> so fixed values and live values
 * share one path. The fixed look-at, orbit, spiral and combined methods build their own
 * ValueAnimator inside a Cmd and write camera properties from its AfterSet event.
 */
using System;
using Jallador.Math;
using Jallador.Runtime;

namespace Jallador.Rendering
{
    public static class CameraCommandExtensions
    {
        #region ControllableViewTrafo
        #region Location

        /// <summary>
        /// The assignment runs only when the command executes. The default CancellationToken passed
        /// here, and to the other Set commands, can never be cancelled.
        /// </summary>
        public static ICommand SetLocationCmd(this ControllableViewTrafo self, V3d location)
        {
            return new Cmd(sender => self.Location.Val = location, new System.Threading.CancellationToken());
        }

        /// <summary>
        /// The current location is read now, when the command is built. If the camera moves before
        /// the command runs, the animation still starts from this snapshot.
        /// </summary>
        public static ICommand AnimateLocationCmd(this ControllableViewTrafo self, V3d to, double seconds)
        {
            return AnimateLocationCmd(self, self.Location.Val, to, seconds);
        }

        public static ICommand AnimateLocationCmd(this ControllableViewTrafo self, V3d to, double seconds, Func<bool> stopPredicate)
        {
            return AnimateLocationCmd(self, self.Location.Val, to, seconds, stopPredicate);
        }

        /// <summary>
        /// The Location property itself is passed as the start, not a copy of its value, so the
        /// start is whatever the animator reads from it.
        /// </summary>
        public static ICommand AnimateLocationCmd(this ControllableViewTrafo self, IGettableValue<V3d> to, double seconds)
        {
            return AnimateLocationCmd(self, self.Location, to, seconds);
        }

        public static ICommand AnimateLocationCmd(this ControllableViewTrafo self, V3d from, V3d to, double seconds)
        {
            return AnimateLocationCmd(self, from, to, seconds, () => false);
        }

        public static ICommand AnimateLocationCmd(this ControllableViewTrafo self, IGettableValue<V3d> from, IGettableValue<V3d> to, double seconds)
        {
            return AnimateLocationCmd(self, from, to, seconds, () => false);
        }

        /// <summary>
        /// Supplies WorldTime.Time as the clock for the fixed-value path.
        /// </summary>
        public static ICommand AnimateLocationCmd(this ControllableViewTrafo self, V3d from, V3d to, double seconds, Func<bool> stopPredicate)
        {
            return AnimateLocationCmd(self, from, to, seconds, stopPredicate, WorldTime.Time);
        }

        public static ICommand AnimateLocationCmd(this ControllableViewTrafo self, IGettableValue<V3d> from, IGettableValue<V3d> to, double seconds, Func<bool> stopPredicate)
        {
            return AnimateLocationCmd(self, from, to, seconds, stopPredicate, WorldTime.Time);
        }

        /// <summary>
        /// Wraps both endpoints in Value&lt;V3d&gt; so they reach the single IGettableValue
        /// overload below.
        /// </summary>
        public static ICommand AnimateLocationCmd(this ControllableViewTrafo self, V3d from, V3d to, double seconds, Func<bool> stopPredicate, IValue<double> timeSource)
        {
            return AnimateLocationCmd(self, new Value<V3d>(from), new Value<V3d>(to), seconds, stopPredicate, timeSource);
        }

        /// <summary>
        /// All location animations end here, so every one of them uses ease-in-ease-out.
        /// </summary>
        public static ICommand AnimateLocationCmd(this ControllableViewTrafo self, IGettableValue<V3d> from, IGettableValue<V3d> to, double seconds, Func<bool> stopPredicate, IValue<double> timeSource)
        {
            return self.Location.AnimateValueCmd(from, to, seconds, Mapping.EaseInEaseOut, stopPredicate, timeSource);
        }

        /// <summary>
        /// Snapshots the current location as the start. The look-at point stays fixed for the whole
        /// move.
        /// </summary>
        public static ICommand AnimateLocationWithFixedLookAtCmd(this ControllableViewTrafo self, V3d to, double seconds, V3d lookAt)
        {
            return AnimateLocationWithFixedLookAtCmd(self, self.Location.Val, to, seconds, lookAt);
        }

        /// <summary>
        /// Passes the live Location property as the start instead of a snapshot.
        /// </summary>
        public static ICommand AnimateLocationWithFixedLookAtCmd(this ControllableViewTrafo self, IGettableValue<V3d> to, double seconds, V3d lookAt)
        {
            return AnimateLocationWithFixedLookAtCmd(self, self.Location, to, seconds, lookAt);
        }
        
        public static ICommand AnimateLocationWithFixedLookAtCmd(this ControllableViewTrafo self, V3d from, V3d to, double seconds, V3d lookAt)
        {
            return AnimateLocationWithFixedLookAtCmd(self, from, to, seconds, lookAt, () => false);
        }

        public static ICommand AnimateLocationWithFixedLookAtCmd(this ControllableViewTrafo self, IGettableValue<V3d> from, IGettableValue<V3d> to, double seconds, V3d lookAt)
        {
            return AnimateLocationWithFixedLookAtCmd(self, from, to, seconds, lookAt, () => false);
        }
        
        public static ICommand AnimateLocationWithFixedLookAtCmd(this ControllableViewTrafo self, V3d from, V3d to, double seconds, V3d lookAt, Func<bool> stopPredicate)
        {
            return AnimateLocationWithFixedLookAtCmd(self, new Value<V3d>(from), new Value<V3d>(to), seconds, lookAt, stopPredicate);
        }

        /// <summary>
        /// Builds its own animator instead of calling AnimateValueCmd so LookAt can be rewritten
        /// after every step. The clock is always WorldTime.Time here because this path takes no
        /// time source.
        /// </summary>
        public static ICommand AnimateLocationWithFixedLookAtCmd(this ControllableViewTrafo self, IGettableValue<V3d> from, IGettableValue<V3d> to, double seconds, V3d lookAt, Func<bool> stopPredicate)
        {
            return new Cmd(sender =>
            {
                // The animator is created only when the command runs, so each execution gets a
                // fresh animation.
                var anim = new ValueAnimator<V3d>(from, to, seconds, Mapping.EaseInEaseOut, stopPredicate);
                // Connecting makes each interpolated value flow into the camera location.
                anim.Interpolant.Connect(self.Location);
                // Rewriting LookAt after each location update keeps the camera aimed at the same
                // point while it moves.
                anim.Interpolant.AfterSet += (s, e) =>
                {
                    self.LookAt.Val = lookAt;
                };
                // Without this connection the animator's time never advances and the camera would
                // not move.
                WorldTime.Time.Connect(anim.Time);
                // On finish both connections are removed, so a later change to the interpolant or
                // to world time no longer drives this camera.
                anim.Finished += (s, e) =>
                {
                    anim.Interpolant.Disconnect(self.Location);
                    WorldTime.Time.Disconnect(anim.Time);
                };
            }, new System.Threading.CancellationToken());
        }

        /// <summary>
        /// One full orbit with linear speed and ccw set to true, no stop condition, the world clock
        /// and no finish callback.
        /// </summary>
        public static ICommand AnimateLocationWithOrbitPointCmd(this ControllableViewTrafo self, V3d from, double seconds, V3d center, V3d axis)
        {
            return AnimateLocationWithOrbitPointCmd(self, from, seconds, center, axis, Mapping.Linear, true, ()=>false, WorldTime.Time, null);
        }

        public static ICommand AnimateLocationWithOrbitPointCmd(this ControllableViewTrafo self, V3d from, double seconds, V3d center, V3d axis, Func<double, double> mapping, bool ccw)
        {
            return AnimateLocationWithOrbitPointCmd(self, from, seconds, center, axis, mapping, ccw, () => false, WorldTime.Time, null);
        }

        public static ICommand AnimateLocationWithOrbitPointCmd(this ControllableViewTrafo self, V3d from, double seconds, V3d center, V3d axis, Func<double, double> mapping, bool ccw, Func<bool> stopPredicate)
        {
            return AnimateLocationWithOrbitPointCmd(self, from, seconds, center, axis, mapping, ccw, stopPredicate, WorldTime.Time, null);
        }

        public static ICommand AnimateLocationWithOrbitPointCmd(this ControllableViewTrafo self, V3d from, double seconds, V3d center, V3d axis, Func<double, double> mapping, bool ccw, Func<bool> stopPredicate, IValue<double> timeSource, System.Action onFinish)
        {
            return AnimateLocationWithOrbitPointCmd(self, new Value<V3d>(from), seconds, center, axis, mapping, ccw, stopPredicate, timeSource, onFinish);
        }

        /// <summary>
        /// The offset from the centre is taken from from.Val here, when the command is built. A
        /// live start value is therefore sampled only once, not per frame.
        /// </summary>
        public static ICommand AnimateLocationWithOrbitPointCmd(this ControllableViewTrafo self, IGettableValue<V3d> from, double seconds, V3d center, V3d axis, Func<double, double> mapping, bool ccw, Func<bool> stopPredicate, IValue<double> timeSource, System.Action onFinish)
        {
            var localFrom = from.Val - center;
            return new Cmd(sender =>
                {
                    // The interpolant runs from 0 to 1. Unlike the fixed look-at path, the time
                    // source goes to the constructor and no connect or disconnect happens here.
                    var anim = new ValueAnimator<double>(0, 1, seconds, mapping, stopPredicate, timeSource);
                    anim.Interpolant.AfterSet += (s, e) =>
                    {
                        // Maps progress to an angle. For example, t = 0.25 gives -π/2, or +π/2
                        // when ccw is false. At t = 1 the angle is a whole turn, so the camera
                        // ends where it began.
                        var ang = -e.Value*Constant.PiTimesTwo;
                        if (!ccw) ang = -ang; 
                        var rotation = M44d.Rotation(axis, ang);

                        // Rotating the stored offset keeps the camera at the same distance from
                        // the centre on every step.
                        self.Location.Val = center + rotation.TransformDir(localFrom);
                        self.LookAt.Val = center;
                    };

                    // The finish handler is attached only when a callback was given, so passing
                    // null is allowed.
                    if (onFinish!=null)
                    {
                        anim.Finished += (s, e) =>
                            {
                                onFinish();
                            };
                    }
                }, new System.Threading.CancellationToken());
        }

        /// <summary>
        /// Spirals the camera around centerOfRevolution while its distance to the centre shrinks to
        /// targetRadius. The gaze turns from straight ahead toward the centre at the same time.
        /// </summary>
        public static Jallador.Runtime.ICommand AnimateSpiralCmd(this ControllableViewTrafo self, V3d from, double seconds, V3d centerOfRevolution, V3d axis, double targetRadius, double revolutions, Func<double, double> mapping)
        {
            var toCenter = from - centerOfRevolution;
            var dist = toCenter.Length;
            var dir = toCenter.Normalized;
            // The amount the radius must shrink. With dist 10 and targetRadius 2 this is 8.
            var animRadius = toCenter.Length - targetRadius;
            // The starting gaze point lies along the camera's current forward at the distance of
            // the start point. It uses the camera's present location, not from.
            var lookAtFrom = self.Location.Val + self.Forward.Val * dist;
            var lookAtTo = centerOfRevolution;
            return new Cmd(sender =>
                {
                    var anim = new ValueAnimator<double>(0, 1, seconds, mapping);
                    WorldTime.Time.Connect(anim.Time);

                    // Each step places the camera on a spiral: it turns revolutions full turns
                    // around axis over the animation while the radius eases down.
                    anim.Interpolant.AfterSet += (s, e) =>
                        {
                            var t = e.Value;
                            // Front-loaded easing. At t = 0.5 this gives 1 − 0.5^4 = 0.9375, so
                            // most of the radius and gaze change happens early.
                            var fastAtEnd = 1 - Fun.Pow(1 - t, 4);
                            var rot = M44d.Rotation(axis, t * Constant.PiTimesTwo * -revolutions);
                            // With the numbers above, t = 0.5 gives radius 10 − 8 × 0.9375 = 2.5.
                            // At t = 1 it gives exactly targetRadius.
                            var dirOut = (dist - animRadius * fastAtEnd) * dir;
                            self.Location.Val = centerOfRevolution + rot.TransformDir(dirOut);
                            // Blends the gaze point with the same weight as the radius, so at t =
                            // 1 the camera looks straight at the centre.
                            self.LookAt.Val = (1-fastAtEnd) * lookAtFrom + fastAtEnd * lookAtTo;
                        };
                    
                    // Detaches the animator from world time once it completes so it stops
                    // receiving ticks.
                    anim.Finished += (s, e) => WorldTime.Time.Disconnect(anim.Time);
                }, new System.Threading.CancellationToken());
        }

        /// <summary>
        /// Fixed-value form that uses no stop condition and the world clock.
        /// </summary>
        public static ICommand AnimateLocationAndLookAtCmd(this ControllableViewTrafo self, V3d fromLocation, V3d toLocation, V3d fromLookAt, V3d toLookAt, double seconds)
        {
            return AnimateLocationAndLookAtCmd(self, fromLocation, toLocation, fromLookAt, toLookAt, seconds, () => false, WorldTime.Time);
        }

        public static ICommand AnimateLocationAndLookAtCmd(this ControllableViewTrafo self, IGettableValue<V3d> fromLocation, IGettableValue<V3d> toLocation, IGettableValue<V3d> fromLookAt, IGettableValue<V3d> toLookAt, double seconds)
        {
            return AnimateLocationAndLookAtCmd(self, fromLocation, toLocation, fromLookAt, toLookAt, seconds, () => false, WorldTime.Time);
        }

        public static ICommand AnimateLocationAndLookAtCmd(this ControllableViewTrafo self, V3d fromLocation, V3d toLocation, V3d fromLookAt, V3d toLookAt, double seconds, Func<bool> stopPredicate)
        {
            return AnimateLocationAndLookAtCmd(self, fromLocation, toLocation, fromLookAt, toLookAt, seconds, stopPredicate, WorldTime.Time);
        }

        public static ICommand AnimateLocationAndLookAtCmd(this ControllableViewTrafo self, IGettableValue<V3d> fromLocation, IGettableValue<V3d> toLocation, IGettableValue<V3d> fromLookAt, IGettableValue<V3d> toLookAt, double seconds, Func<bool> stopPredicate)
        {
            return AnimateLocationAndLookAtCmd(self, fromLocation, toLocation, fromLookAt, toLookAt, seconds, stopPredicate, WorldTime.Time);
        }

        /// <summary>
        /// Wraps all four endpoints so they reach the IGettableValue overload.
        /// </summary>
        public static ICommand AnimateLocationAndLookAtCmd(this ControllableViewTrafo self, V3d fromLocation, V3d toLocation, V3d fromLookAt, V3d toLookAt, double seconds, Func<bool> stopPredicate, IValue<double> timeSource)
        {
            return AnimateLocationAndLookAtCmd(self, new Value<V3d>(fromLocation), new Value<V3d>(toLocation), new Value<V3d>(fromLookAt), new Value<V3d>(toLookAt), seconds, stopPredicate, timeSource);
        }

        /// <summary>
        /// Returns a parent command whose body, when run, enqueues separate location and look-at
        /// animations on the sender. Both share the same duration, stop predicate and clock, so
        /// they run side by side.
        /// </summary>
        public static ICommand AnimateLocationAndLookAtCmd(this ControllableViewTrafo self, IGettableValue<V3d> fromLocation, IGettableValue<V3d> toLocation, IGettableValue<V3d> fromLookAt, IGettableValue<V3d> toLookAt, double seconds, Func<bool> stopPredicate, IValue<double> timeSource)
        {
            ICommand locCmd = null;
            var cmd = new Jallador.Runtime.Cmd();
            cmd.Command = (sender) =>
            {
                // locCmd is assigned inside the body, so it stays null until the parent command
                // has executed.
                sender.Enqueue(locCmd = self.AnimateLocationCmd(fromLocation, toLocation, seconds, stopPredicate, timeSource));
                sender.Enqueue(self.AnimateLookAtCmd(fromLookAt, toLookAt, seconds, stopPredicate, timeSource));
                (locCmd as Jallador.Runtime.Cmd).Finished += delegate (object s, EventArgs e)
                {
                    // Finished is null when nobody has subscribed to the parent, hence the check.
                    if (cmd.Finished != null) cmd.Finished(s, e);
                };
            };

            return cmd;
        }

        #endregion

        #region Forward

        /// <summary>
        /// The vector is stored as given; unlike the animated forms it is not normalized.
        /// </summary>
        public static ICommand SetForwardCmd(this ControllableViewTrafo self, V3d forward)
        {
            return new Jallador.Runtime.Cmd(
                sender => self.Forward.Val = forward, 
                new System.Threading.CancellationToken()
            );
        }

        /// <summary>
        /// Snapshots the current forward vector as the start.
        /// </summary>
        public static ICommand AnimateForwardCmd(this ControllableViewTrafo self, V3d to, double seconds)
        {
            return AnimateForwardCmd(self, self.Forward.Val, to, seconds);
        }

        public static ICommand AnimateForwardCmd(this ControllableViewTrafo self, V3d to, double seconds, Func<bool> stopPredicate)
        {
            return AnimateForwardCmd(self, self.Forward.Val, to, seconds, stopPredicate);
        }

        /// <summary>
        /// Both endpoints are normalized, so inputs of any length animate between unit directions.
        /// </summary>
        public static ICommand AnimateForwardCmd(this ControllableViewTrafo self, V3d from, V3d to, double seconds)
        {
            return self.Forward.AnimateValueCmd(from.Normalized, to.Normalized, seconds, Mapping.EaseInEaseOut, () => false);
        }

        public static ICommand AnimateForwardCmd(this ControllableViewTrafo self, V3d from, V3d to, double seconds, Func<bool> stopPredicate)
        {
            return self.Forward.AnimateValueCmd(from.Normalized, to.Normalized, seconds, Mapping.EaseInEaseOut, stopPredicate);
        }

        #endregion        

        #region LookAt

        /// <summary>
        /// Sets the look-at point once, when the command executes.
        /// </summary>
        public static ICommand SetLookAtCmd(this ControllableViewTrafo self, V3d lookAt)
        {
            return new Jallador.Runtime.Cmd(
                sender => self.LookAt.Val = lookAt, 
                new System.Threading.CancellationToken()
            );
        }

        /// <summary>
        /// Wraps the target so it reaches the overload that derives a start point.
        /// </summary>
        public static ICommand AnimateLookAtCmd(this ControllableViewTrafo self, V3d to, double seconds)
        {
            return AnimateLookAtCmd(self, new Value<V3d>(to), seconds);
        }

        public static ICommand AnimateLookAtCmd(this ControllableViewTrafo self, V3d to, double seconds, Func<bool> stopPredicate)
        {
            return AnimateLookAtCmd(self, new Value<V3d>(to), seconds, stopPredicate);
        }

        public static ICommand AnimateLookAtCmd(this ControllableViewTrafo self, IGettableValue<V3d> to, double seconds)
        {
            return AnimateLookAtCmd(self, to, seconds, () => false);
        }

        /// <summary>
        /// Derives the start from the current view. It is the point along the current forward at
        /// the same distance from the camera as the target. For example, a camera at the origin
        /// with forward (0,0,-1) and target (3,0,-4) gives distance 5 and start (0,0,-5). This is
        /// computed when the command is built.
        /// </summary>
        public static ICommand AnimateLookAtCmd(this ControllableViewTrafo self, IGettableValue<V3d> to, double seconds, Func<bool> stopPredicate)
        {
            var fromLookAt = new Value<V3d>(self.Location.Val + self.Forward.Val * (to.Val - self.Location.Val).Length);
            return AnimateLookAtCmd(self, fromLookAt, to, seconds, stopPredicate);
        }

        public static ICommand AnimateLookAtCmd(this ControllableViewTrafo self, V3d from, V3d to, double seconds)
        {
            return AnimateLookAtCmd(self, new Value<V3d>(from), new Value<V3d>(to), seconds, () => false);
        }

        public static ICommand AnimateLookAtCmd(this ControllableViewTrafo self, IGettableValue<V3d> from, IGettableValue<V3d> to, double seconds)
        {
            return AnimateLookAtCmd(self, from, to, seconds, () => false);
        }

        public static ICommand AnimateLookAtCmd(this ControllableViewTrafo self, V3d from, V3d to, double seconds, Func<bool> stopPredicate)
        {
            return AnimateLookAtCmd(self, new Value<V3d>(from), new Value<V3d>(to), seconds, stopPredicate, WorldTime.Time);
        }

        public static ICommand AnimateLookAtCmd(this ControllableViewTrafo self, IGettableValue<V3d> from, IGettableValue<V3d> to, double seconds, Func<bool> stopPredicate)
        {
            return AnimateLookAtCmd(self, from, to, seconds, stopPredicate, WorldTime.Time);
        }

        public static ICommand AnimateLookAtCmd(this ControllableViewTrafo self, V3d from, V3d to, double seconds, Func<bool> stopPredicate, IValue<double> timeSource)
        {
            return AnimateLookAtCmd(self, new Value<V3d>(from), new Value<V3d>(to), seconds, stopPredicate, timeSource);
        }

        /// <summary>
        /// All look-at animations end here with ease-in-ease-out.
        /// </summary>
        public static ICommand AnimateLookAtCmd(this ControllableViewTrafo self, IGettableValue<V3d> from, IGettableValue<V3d> to, double seconds, Func<bool> stopPredicate, IValue<double> timeSource)
        {
            return self.LookAt.AnimateValueCmd(from, to, seconds, Mapping.EaseInEaseOut, stopPredicate, timeSource);
        }
        #endregion

        #region Sky

        /// <summary>
        /// The sky vector is stored as given, without normalizing.
        /// </summary>
        public static ICommand SetSkyCmd(this ControllableViewTrafo self, V3d sky)
        {
            return new Jallador.Runtime.Cmd(
                sender => self.Sky.Val = sky,
                new System.Threading.CancellationToken()
            );
        }

        /// <summary>
        /// Snapshots the current sky vector as the start.
        /// </summary>
        public static ICommand AnimateSkyCmd(this ControllableViewTrafo self, V3d to, double seconds)
        {
            return AnimateSkyCmd(self, self.Sky.Val, to, seconds);
        }

        public static ICommand AnimateSkyCmd(this ControllableViewTrafo self, V3d to, double seconds, Func<bool> stopPredicate)
        {
            return AnimateSkyCmd(self, self.Sky.Val, to, seconds, stopPredicate);
        }

        /// <summary>
        /// Both endpoints are normalized. This overload passes no stop predicate or time source to
        /// AnimateValueCmd.
        /// </summary>
        public static ICommand AnimateSkyCmd(this ControllableViewTrafo self, V3d from, V3d to, double seconds)
        {
            return self.Sky.AnimateValueCmd(from.Normalized, to.Normalized, seconds, Mapping.EaseInEaseOut);
        }

        public static ICommand AnimateSkyCmd(this ControllableViewTrafo self, V3d from, V3d to, double seconds, Func<bool> stopPredicate)
        {
            return self.Sky.AnimateValueCmd(from.Normalized, to.Normalized, seconds, Mapping.EaseInEaseOut, stopPredicate);
        }

        #endregion

        #endregion

        #region Near

        /// <summary>
        /// Works on any ICamera because it only uses NearDistance.
        /// </summary>
        public static ICommand SetNearCmd(this ICamera self, double near)
        {
            return new Jallador.Runtime.Cmd(
                sender => self.NearDistance.Val = near,
                new System.Threading.CancellationToken()
            );
        }

        /// <summary>
        /// Snapshots the current near distance as the start.
        /// </summary>
        public static ICommand AnimateNearCmd(this ICamera self, double to, double seconds)
        {
            return AnimateNearCmd(self, self.NearDistance.Val, to, seconds);
        }

        /// <summary>
        /// Passes no stop predicate or time source to AnimateValueCmd.
        /// </summary>
        public static ICommand AnimateNearCmd(this ICamera self, double from, double to, double seconds)
        {
            return self.NearDistance.AnimateValueCmd(from, to, seconds, Mapping.EaseInEaseOut);
        }

        #endregion

        #region Far

        /// <summary>
        /// Works on any ICamera because it only uses FarDistance.
        /// </summary>
        public static ICommand SetFarCmd(this ICamera self, double far)
        {
            return new Jallador.Runtime.Cmd(
                sender => self.FarDistance.Val = far,
                new System.Threading.CancellationToken()
            );
        }

        /// <summary>
        /// Snapshots the current far distance as the start.
        /// </summary>
        public static ICommand AnimateFarCmd(this ICamera self, double to, double seconds)
        {
            return AnimateFarCmd(self, self.FarDistance.Val, to, seconds);
        }

        /// <summary>
        /// Same form as the near animation: ease-in-ease-out with no stop predicate or time source.
        /// </summary>
        public static ICommand AnimateFarCmd(this ICamera self, double from, double to, double seconds)
        {
            return self.FarDistance.AnimateValueCmd(from, to, seconds, Mapping.EaseInEaseOut);
        }

        #endregion

        #region OnCamera

        /// <summary>
        /// Sets the width of an OrthoCamera when the command executes.
        /// </summary>
        public static ICommand SetWidthCmd(this OrthoCamera self, double width)
        {
            return new Jallador.Runtime.Cmd(
                sender => self.Width.Val = width,
                new System.Threading.CancellationToken()
            );
        }

        /// <summary>
        /// Snapshots the current width as the start.
        /// </summary>
        public static ICommand AnimateWidthCmd(this OrthoCamera self, double to, double seconds)
        {
            return AnimateWidthCmd(self, self.Width.Val, to, seconds);
        }

        public static ICommand AnimateWidthCmd(this OrthoCamera self, double to, double seconds, Func<bool> stopPredicate)
        {
            return AnimateWidthCmd(self, self.Width.Val, to, seconds, stopPredicate);
        }

        /// <summary>
        /// Supplies a stop predicate that always returns false.
        /// </summary>
        public static ICommand AnimateWidthCmd(this OrthoCamera self, double from, double to, double seconds)
        {
            return AnimateWidthCmd(self, from, to, seconds, () => false);
        }

        /// <summary>
        /// All width animations end here with ease-in-ease-out.
        /// </summary>
        public static ICommand AnimateWidthCmd(this OrthoCamera self, double from, double to, double seconds, Func<bool> stopPredicate)
        {
            return self.Width.AnimateValueCmd(from, to, seconds, Mapping.EaseInEaseOut, stopPredicate);
        }

        #endregion
    }
}
