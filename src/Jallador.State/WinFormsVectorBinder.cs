/*
 * Binds V3d or V3f states to a VectorControl and converts every value through V3d. Init sets the
 * control's limits and increment from the spec, picks a getter and setter from static tables keyed
 * by state type, and pushes the current value. Connect then routes control edits to the base
 * binder.
 */
using Jallador.Math;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Jallador.State
{
/// WinFormsVectorBinder
public class WinFormsVectorBinder : BaseWinFormsBinder<V3d>
{
    private VectorControl m_vectorControl = null;

    private static readonly Dictionary<Type, Action< IState, V3d> > s_setters= new Dictionary<Type, Action<IState, V3d> >
    {
        [typeof(ValueState< V3d> )] =  (s,val) => ((ValueState< V3d> )s).Value = val,
        [typeof(ValueState< V3f> )] =  (s,val) => ((ValueState< V3f> )s).Value = (V3f)val,

    } ;

    private static readonly Dictionary<Type, Func<  IState, V3d> > s_getters = new Dictionary<Type, Func<  IState, V3d> >
    {
        [typeof(ValueState< V3d> )] =  s => ((ValueState< V3d> )s).Value,
        [typeof(ValueState< V3f> )] =  s => (V3d)(((ValueState< V3f> )s).Value)
    } ;

    public WinFormsVectorBinder() { }

    public WinFormsVectorBinder( IEnumerable<IState> states,
                                        Jallador.SceneGraph.ISpec spec,
                                        object target )
        : base( states, spec, target ) { }

public override void Init(object target,  out Func<IState, V3d> getter,  out Action<IState, V3d> setter )
{
    m_vectorControl = (VectorControl)target;

    // A NaN bound in the spec means unbounded and is mapped to the int range.
    m_vectorControl.Minimum = ( double.IsNaN(m_spec.Minimum) ) ? ( decimal )int.MinValue : ( decimal )m_spec.Minimum ;
    m_vectorControl.Maximum = ( double.IsNaN(m_spec.Maximum) ) ? ( decimal )int.MaxValue : ( decimal )m_spec.Maximum;
    m_vectorControl.Increment = ( decimal )m_spec.Step;

    // State types missing from either table cause ArgumentException here, before any value is
    // pushed.
    if ( s_getters.TryGetValue( m_type, out getter ) == false) throw new ArgumentException("binder can not handle this type");
    if ( s_setters.TryGetValue( m_type, out setter ) == false) throw new ArgumentException("binder can not handle this type");

    // SetValue runs after getter and setter are assigned, and SetEnabledElements then limits which
    // components can be edited.
    this.SetValue();

    m_vectorControl.SetEnabledElements(m_spec.VectorElementsEnabled);
}

public override  bool HasUndefinedState  { get { return true; } }

public override V3d UndefinedValue          { get { return V3d.OOO;} }

public override void SetControlValue(V3d val , bool isUndefined )
{
    // In the undefined case the control shows UndefinedValue instead of the supplied val.
    m_vectorControl.Value = isUndefined ? UndefinedValue : val;
}

public override V3d ControlValue
{
    get { return m_vectorControl.Value; }
}

public override void Connect()
{
    // This guard prevents a second subscription when Connect is called again; Disconnect clears
    // the flag so a later Connect can attach the handler again.
    if (m_connected != true)
    {
        m_vectorControl.ValueChanged += OnVectorChanged;
        m_connected = true;
    }
}

public override void Disconnect()
{
    if (m_connected == true)
    {
        m_vectorControl.ValueChanged -= OnVectorChanged;
        m_connected = false;
    }
}


private void OnVectorChanged( object sender, EventArgs e )
{
    // Every ValueChanged event from the control is forwarded, including changes made through
    // SetControlValue.
    ControlValueChanged();
}

/// users can register new state types
public static void RegisterState( Type stateType, Func<IState, V3d > getter, Action<IState, V3d> setter)
{
    // Entries are shared by all vector binders and replace any existing entry for the same type.
    s_setters[stateType] = setter;
    s_getters[stateType] = getter;
}

}

}
