/*
 * Holds a render task's display settings (background colour, cull and fill mode, bounding box and
 * axes) as a change-counted state object that can be coded, together with a rule that pushes them
 * into the task. Each setter that really changes a value bumps a generation counter and raises
 * Changed. RenderTaskPropertiesRule copies the settings into the RenderTask from the environment
 * map only when that counter differs from the one it last applied.
 */
using System;
using System.Collections.Generic;
using Jallador.Algodat;
using Jallador.Runtime;
using Jallador.Control;
using Jallador.SceneGraph;



namespace Jallador.Rendering
{
    [RegisterTypeInfo]
    public class RenderTaskProps : IState, IGenerational, IFieldCodeable
    {
        public const string Identifier = "RenderTaskProperties";

        private string m_renderTaskName;

        private Jallador.Math.C4f m_backgroundColor;
        private Jallador.Base.FillMode m_fillMode;
        private Jallador.Base.CullMode m_cullMode;
        private bool m_boundingBox;
        private bool m_axes;

        /// <summary>
        /// Counts effective changes; consumers compare it with a stored value to see whether the
        /// settings moved.
        /// </summary>
        int m_generation = 0;

        /// <summary>
        /// Defaults: Gray20 background, filled polygons, counter-clockwise culling, no bounding
        /// box, no axes and generation 0.
        /// </summary>
        public RenderTaskProps()
        {
            m_backgroundColor = Jallador.Math.C4f.Gray20;
            m_fillMode = Jallador.Base.FillMode.Fill;
            m_cullMode = Jallador.Base.CullMode.CounterClockwise;
            m_boundingBox = false;
            m_axes = false;
            m_generation = 0;
        }

        #region IState members

        public Jallador.Math.C4f BackgroundColor
        {
            get { return m_backgroundColor; }
            set 
            {
                // Assigning the current value does nothing: Generation stays the same and Changed
                // is not raised. The other tracked setters follow the same pattern.
                if (m_backgroundColor != value)
                {
                    m_backgroundColor = value; 
                    Update();
                }
            }
        }

        public Jallador.Base.CullMode GlobalCullMode
        {
            get { return m_cullMode; }
            set 
            {
                if (m_cullMode != value)
                {
                    m_cullMode = value;
                    Update();
                }
            }
        }

        public Jallador.Base.FillMode GlobalFillMode
        {
            get { return m_fillMode; }
            set 
            {
                if (m_fillMode != value)
                {
                    m_fillMode = value;
                    Update();
                }
            }
        }

        public bool ShowGlobalBoundingBox
        {
            get { return m_boundingBox; }
            set 
            {
                if (m_boundingBox != value)
                {
                    m_boundingBox = value;
                    Update();
                }
            }
        }

        public bool ShowGlobalAxes
        {
            get { return m_axes; }
            set 
            {
                if (m_axes != value)
                {
                    m_axes = value;
                    Update();
                }
            }
        }

        /// <summary>
        /// TaskName is outside the change tracking: setting it neither bumps Generation nor raises
        /// Changed, and it is not among the coded fields.
        /// </summary>
        public string TaskName
        {
            get { return m_renderTaskName; }
            set { m_renderTaskName = value; }
        }

        #endregion

        #region Changed event

        /// <summary>
        /// The generation is incremented before Changed fires, so handlers already see the new
        /// value. The handler is copied to a local so that the null check and the call use the same
        /// delegate.
        /// </summary>
        void Update()
        {
            m_generation++;
            EventHandler handler = this.Changed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public event EventHandler Changed;

        #endregion

        #region IResettable members

        public void ResetAccumulatedState()
        {
        }

        #endregion

        #region IGenerational Members

        /// <summary>
        /// Both accessors throw NotSupportedException; Generation is the only usable member of this
        /// interface.
        /// </summary>
        public object Obj
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public int Generation
        {
            get { return m_generation; }
        }

        #endregion

        #region IFieldCodeable

        /// <summary>
        /// Tags 0 to 5 pair each field with a name. The coders write into the private fields by ref
        /// and bypass the setters, so decoding raises no Changed event; Generation comes back from
        /// tag 5.
        /// </summary>
        public IEnumerable<FieldCoder> GetFieldCoders()
        {
            yield return new FieldCoder(0, "Color",
                (c, rtp) => c.Code(ref ((RenderTaskProps)rtp).m_backgroundColor)
                );

            yield return new FieldCoder(1, "FillMode",
                (c, rtp) => c.Code<Base.FillMode>(ref ((RenderTaskProps)rtp).m_fillMode)
                );

            yield return new FieldCoder(2, "CullMode",
                (c, rtp) => c.Code<Base.CullMode>(ref ((RenderTaskProps)rtp).m_cullMode)
                );

            yield return new FieldCoder(3, "BoundingBox",
                (c, rtp) => c.Code(ref ((RenderTaskProps)rtp).m_boundingBox)
                );

            yield return new FieldCoder(4, "Axes",
                (c, rtp) => c.Code(ref ((RenderTaskProps)rtp).m_axes)
                );

            yield return new FieldCoder(5, "Generation",
                (c, rtp) => c.Code(ref((RenderTaskProps)rtp).m_generation)
                );
        }

        #endregion
    }

    [Rule(typeof(RenderUI.RenderTaskProperties))]
    public class RenderTaskPropertiesRule : IRule, IDisposeAndRemove
    {
        RenderTaskProps m_properties;
        RenderTask m_task;
        /// <summary>
        /// Starts at -1, so a fresh settings object with Generation 0 is applied on the first
        /// SetParameters.
        /// </summary>
        int m_generation = -1;

        public RenderTaskPropertiesRule(
            RenderUI.RenderTaskProperties instance,
            AbstractTraversal traversal)
        {
            m_properties = instance.Properties;
            // A RenderTask must already be registered in the environment map when the rule is
            // built; it is captured once here.
            m_task = traversal.EnvironmentMap.Get<RenderTask>(RenderTask.Identifier);
        }

        public void InitForPath(AbstractTraversal traversal)
        {
        }

        public ISg SetParameters(AbstractTraversal traversal)
        {
            // For example, after two effective setter changes Generation is 2 while the rule last
            // stored 0. All five settings are copied and 2 is remembered, and later traversals
            // skip the copy until the next change.
            if (m_generation != m_properties.Generation)
            {
                m_task.BackgroundColor = m_properties.BackgroundColor;
                m_task.GlobalCullMode = m_properties.GlobalCullMode;
                m_task.GlobalFillMode = m_properties.GlobalFillMode;
                m_task.ShowGlobalAxes = m_properties.ShowGlobalAxes;
                m_task.ShowGlobalBoundingBox = m_properties.ShowGlobalBoundingBox;
                m_generation = m_properties.Generation;
            }

            return EmptyLeaf.Singleton;
        }

        public bool DisposeAndRemove(DisposeAndRemoveTraversal t)
        {
            return true;
        }
    }

}
