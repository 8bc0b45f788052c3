/*
 * Holds a viewer pose as observable Location, Forward and Sky values, and derives Right, Up, a
 * look-at point and a view Trafo3d from them. Each value's set handlers reject unchanged input and
 * then rebuild the cached trafo, bump Generation and raise Changed, so any edit through a property
 * keeps the trafo in step. Right and Up are never stored; their getters recompute them from
 * Forward and Sky on every read. The turn helpers and CopyFrom work only by assigning these
 * properties, so they go through the same rebuild path.
 */
using System;
using System.Collections.Generic;
using Jallador.Math;
using Jallador.Runtime;

namespace Jallador.Rendering
{
    public class ControllableViewTrafo : IGenerational
    {
        #region Properties

        /// <summary>
        /// Position of the viewer, in world coordinates.
        /// </summary>
        public Value<V3d> Location
        {
            get
            {
                return m_locationValue;
            }

        }

        public Value<V3d> LookAt
        {
            get
            {
                return m_lookAtValue;
            }

        }

        public Value<V3d> Forward
        {
            get
            {
                return m_forwardValue;
            }

        }

        public Value<V3d> Sky
        {
            get
            {
                return m_skyValue;
            }

        }

        /// <summary>
        /// Right and Up are read-only derived values; a consumer that wants to change them must set
        /// Forward or Sky.
        /// </summary>
        public GetValue<V3d> Right
        {
            get
            {
                return m_rightValue;
            }

        }

        public GetValue<V3d> Up
        {
            get
            {
                return m_upValue;
            }

        }

        private Trafo3d m_trafo = Trafo3d.Identity;

        /// <summary>
        /// Setting Trafo does not store the value. It decomposes the value into location, forward
        /// and sky, and m_trafo is then rebuilt from those vectors by the set handlers.
        /// </summary>
        public Trafo3d Trafo
        {
            get
            {
                return m_trafo;
            }
            set
            {
                UpdateVectors(value);
            }
        }

        #endregion

        #region Fields / Initalization

        private Value<V3d> m_locationValue = new Value<V3d>(V3d.Zero);
        private Value<V3d> m_lookAtValue = new Value<V3d>();
        private Value<V3d> m_forwardValue = new Value<V3d>(V3d.ZAxis);
        private Value<V3d> m_skyValue = new Value<V3d>(V3d.YAxis);
        // right and up are virtual values here - the getters provided are overriden

        private GetValue<V3d> m_rightValue = new GetValue<V3d>();
        private GetValue<V3d> m_upValue = new GetValue<V3d>();

        private EventHandler m_changed;

        public ControllableViewTrafo()
        {
            // Flags an assignment of the current location as cancelled, so that re-setting the
            // same position need not rebuild the trafo or advance Generation.
            m_locationValue.BeforeSet += (sender, e) =>
            {
                if (e.Value == Location.Val)
                {
                    e.Cancel = true;
                }
            };
            m_locationValue.AfterSet += (sender, e) =>
            {
                UpdateTrafo();
            };

            // Setting LookAt turns it into a direction. A target equal to the location has no
            // direction and is cancelled. Any other target sets Forward to the normalized offset
            // from the location.
            m_lookAtValue.BeforeSet += (sender, e) =>
             {
                 if (e.Value == Location.Val)
                 {
                     e.Cancel = true;
                     return;
                 }

                 // Example: location (0,0,0) and target (0,0,10) give Forward (0,0,1).
                 Forward.Val = (e.Value - Location.Val).Normalized;

                 UpdateTrafo();
             };
            // The getter returns a point one unit ahead along Forward, not the target that was
            // set. After the example above, LookAt reads back (0,0,1).
            m_lookAtValue.BeforeGet += (sender, e) =>
             {
                 e.Override = true;
                 e.Value = Location.Val + Forward.Val;
             };

            // Forward is normalized on the way in, and an unchanged direction is cancelled before
            // the AfterSet rebuild.
            m_forwardValue.BeforeSet += (sender, e) =>
            {
                e.Value.Normalize();

                e.Override = true;

                if (e.Value == Forward.Val)
                {
                    e.Cancel = true;
                }
            };
            m_forwardValue.AfterSet += (sender, e) =>
            {
                UpdateTrafo();
            };

            // Sky follows the same normalize-and-compare rule as Forward.
            m_skyValue.BeforeSet += (sender, e) =>
            {
                e.Value.Normalize();

                e.Override = true;

                if (e.Value == Sky.Val)
                {
                    e.Cancel = true;
                }
            };
            m_skyValue.AfterSet += (sender, e) =>
            {
                UpdateTrafo();
            };

            // Right is Forward × Sky, normalized. When Forward equals Sky or its negation, the
            // cross product would be zero, so the X axis is used instead.
            m_rightValue.BeforeGet += (sender, e) =>
            {
                e.Override = true;
                var forward = Forward.Val;
                var sky = Sky.Val;
                // Example: forward (0,0,1) and sky (0,1,0) give Cross = (-1,0,0).
                e.Value = forward == sky | forward == -sky ? V3d.XAxis : V3d.Cross(forward, sky).Normalized;
            };

            // Up is Right × Forward, normalized, which makes it perpendicular to both. With right
            // (-1,0,0) and forward (0,0,1), this gives (0,1,0).
            m_upValue.BeforeGet += (sender, e) =>
            {
                e.Override = true;
                var right = Right.Val;
                var forward = Forward.Val;
                e.Value = right == forward ? V3d.YAxis : V3d.Cross(right, forward).Normalized;
            };

            // Builds the starting trafo from the default pose (origin, forward +Z, sky +Y). No
            // handler has run yet at this point, so this is needed.
            m_trafo = Trafo3d.ViewTrafo(Location.Val, Right.Val, Up.Val, Forward.Val);
        }

        /// <summary>
        /// Calls this() first so the handlers are attached before the decomposed vectors are
        /// assigned; each assignment then rebuilds the trafo.
        /// </summary>
        public ControllableViewTrafo(Trafo3d trafo)
            :
                this()
        {
            UpdateVectors(trafo);
        }

        public ControllableViewTrafo(V3d location, V3d forward, V3d sky)
            : this()
        {
            m_locationValue.Val = location;
            m_forwardValue.Val = forward;
            m_skyValue.Val = sky;
        }

        #endregion

        /// <summary>
        /// Every accepted change ends here. It recomputes the view trafo from the current vectors,
        /// advances Generation by one and notifies subscribers.
        /// </summary>
        private void UpdateTrafo()
        {
            m_trafo = Trafo3d.ViewTrafo(Location.Val, Right.Val, Up.Val, Forward.Val);
            m_generation++;
            if (m_changed != null)
            {
                m_changed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Reads the camera-to-world (Backward) matrix. Column 3 holds the position, column 2 the
        /// viewing direction and column 1 the up/sky direction. The assignments run in that order,
        /// and each one can trigger its own rebuild.
        /// </summary>
        private void UpdateVectors(Trafo3d newTrafo)
        {
            Location.Val = newTrafo.Backward.C3.XYZ;
            Forward.Val = newTrafo.Backward.C2.XYZ;
            Sky.Val = newTrafo.Backward.C1.XYZ;
        }

        /// <summary>
        /// Each nested initializer sets Val on the Value object that the new instance already owns.
        /// The copy therefore gets its own values and handlers, not shared ones.
        /// </summary>
        public ControllableViewTrafo Clone()
        {
            return new ControllableViewTrafo()
            {
                Location = { Val = Location.Val },
                Forward = { Val = Forward.Val },
                Sky = { Val = Sky.Val }
            };
        }

        /// <summary>
        /// Copies only the three source vectors; LookAt, Right, Up and the trafo follow from them
        /// through the handlers.
        /// </summary>
        public void CopyFrom(ControllableViewTrafo viewTrafo)
        {
            Location.Val = viewTrafo.Location.Val;
            Forward.Val = viewTrafo.Forward.Val;
            Sky.Val = viewTrafo.Sky.Val;
        }

        /// <summary>
        /// Projects the view onto the plane perpendicular to Sky. For example, forward (0,0.6,0.8)
        /// with sky (0,1,0) gives right (-1,0,0), and Sky × Right = (0,0,1).
        /// </summary>
        public void LevelViewingDirection()
        {
            Forward.Val = V3d.Cross(Sky.Val, Right.Val);
        }

        /// <summary>
        /// Sky is left unchanged, so Right is recomputed from the new forward. Repeating the call
        /// four times returns to the start.
        /// </summary>
        public void TurnRight90Degrees()
        {
            Forward.Val = Right.Val;
        }

        public void TurnLeft90Degrees()
        {
            Forward.Val = -Right.Val;
        }

        /// <summary>
        /// The old sky is saved first because Sky is overwritten before Forward. Between the two
        /// assignments Forward and Sky are opposite, so the trafo rebuilt at that moment uses the
        /// X-axis fallback for Right.
        /// </summary>
        public void TurnUp90Degrees()
        {
            V3d sky = Sky.Val;
            Sky.Val = -Forward.Val;
            Forward.Val = sky;
        }

        public void TurnDown90Degrees()
        {
            V3d sky = Sky.Val;
            Sky.Val = Forward.Val;
            Forward.Val = -sky;
        }

        #region IGenerational Members

        private int m_generation = 0;
        /// <summary>
        /// Advances once per rebuild, so a consumer can detect a change by comparing against the
        /// last number it saw.
        /// </summary>
        public int Generation
        {
            get { return m_generation; }
        }
        #endregion

        /// <summary>
        /// Adds and removes handlers without a lock. Each call builds a new combined delegate and
        /// publishes it only if m_changed still holds the delegate it started from.
        /// </summary>
        public event EventHandler Changed
        {
            add
            {
                EventHandler eh = m_changed;
                EventHandler assumed;
                do
                {
                    assumed = eh;
                    EventHandler newEh = (EventHandler)System.Delegate.Combine(assumed, value);
                    // CompareExchange returns the value it actually found; if another thread
                    // changed the list in between, the loop retries with that newer value.
                    eh = System.Threading.Interlocked.CompareExchange<EventHandler>(ref m_changed, newEh, assumed);
                } while (eh != assumed);
            }
            remove
            {
                EventHandler eh = m_changed;
                EventHandler assumed;
                do
                {
                    assumed = eh;
                    EventHandler newEh = (EventHandler)System.Delegate.Remove(assumed, value);
                    eh = System.Threading.Interlocked.CompareExchange<EventHandler>(ref m_changed, newEh, assumed);
                } while (eh != assumed);
            }
        }
    }
}
