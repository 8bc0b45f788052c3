/*
 * Keeps metadata specs per instance type. InstanceSpecService.Global indexes every InstanceSpec
 * subclass under its full name minus the trailing Spec, so an instance type Ns.Box finds
 * Ns.BoxSpec. GetSpec creates that spec on first request and caches it. The Spec and
 * ValidateAndRepair extensions route an instance to its spec, and validation climbs the parent
 * chain until a subclass override handles it.
 */
using Jallador.Algodat;
using System;
using System.Linq;
using Jallador.Runtime;
using System.Collections.Generic;

namespace Jallador.SceneGraph
{
    [RegisterTypeInfo]
    public class InstanceSpec : InheritedDictionary<string, object>, ISpec
    {
        #region Constructor

        public InstanceSpec() : this(null) { }
        
        /// <summary>
        /// Each inherited field spec is rebuilt with this spec as its owner, so the child gets its
        /// own FieldSpec objects instead of sharing the parent's.
        /// </summary>
        public InstanceSpec(InstanceSpec parent) : base(parent) 
        {
            if (parent != null && parent.Fields != null)
            {
                Fields = parent.Fields.AsEnumerable().Select(x => new FieldSpec(this, x)).ToArray(); 
            }
        }

        #endregion

        #region Properties & methods

        public static class Property
        {
            public const string Name = "Name";
            public const string IsPersistent = "IsPersistent";
            public const string Fields = "Fields";
            public const string UIControl = "UserInterfaceControl";
        }

        public string Name { get { return Get<string>(Property.Name); } set { this[Property.Name] = value; } }
        /// <summary>
        /// Reads as false when unset.
        /// </summary>
        public bool IsPersistent { get { return Get<bool>(Property.IsPersistent, false); } set { this[Property.IsPersistent] = value; } }
        public string UserInterfaceControl { get { return Get<string>(Property.UIControl); } set { this[Property.UIControl] = value; } }
        public FieldSpec[] Fields { get { return Get<FieldSpec[]>(Property.Fields); } set { this[Property.Fields] = value; } }

        public FieldSpec GetFieldSpec(string name)
        {
            // First throws when no field has that name.
            return Fields.First(f => f.Name == name);
        }

        /// <summary>
        /// The base version adds no checks: it forwards to the parent spec, so a wrapper returned
        /// by GetSpec reaches the cached subclass's override; with no parent it returns an empty
        /// sequence.
        /// </summary>
        public virtual IEnumerable<string> ValidateAndRepair(Instance instance, IEnumerable<string> changedFields)
        {
            if (Parent != null) return ((ISpec)Parent).ValidateAndRepair(instance, changedFields);
            return Enumerable.Empty<string>();
        }

        #endregion
    }

    public static class SpecExtensions
    {
        #region static Methods

        public static InstanceSpec Spec(this Instance instance)
        { 
            return InstanceSpecService.Global.GetSpec(instance.GetType());
        }

        public static IEnumerable<string> ValidateAndRepair(this Instance instance, IEnumerable<string> changedFields)
        {
            var spec = instance.Spec();
            if (spec != null) return spec.ValidateAndRepair(instance, changedFields);
            return Enumerable.Empty<string>();
        }
        
        public static string GetUserInterfaceControlId(this ISpec spec)
        {
            // Instance specs and field specs store the control id under different keys; any other
            // ISpec gives null.
            if (spec is InstanceSpec) return ((InstanceSpec)spec).Get<string>(InstanceSpec.Property.UIControl, null);
            if (spec is FieldSpec) return ((FieldSpec)spec).Get<string>("UIControl", null);
            return null;
        }

        #endregion
    }

    /// <summary>
    /// A service which contains the meta informations about all InstanceSpecs,
    /// which allows for e.g. creating instances of spec based on their type name.
    /// </summary>
    public class InstanceSpecService
    {
        #region Static Members

        public static InstanceSpecService Global;

        static InstanceSpecService()
        {
            Report.BeginTimed(4, "creating global InstanceSpecService");
            Global = new InstanceSpecService();
            Report.End();
        }
        
        #endregion

        private Dictionary<string, InstanceSpec> m_specs = new Dictionary<string, InstanceSpec>();
        private Dictionary<string, Type> m_types = new Dictionary<string, Type>();
        private System.Threading.SpinLock m_spinLock = new System.Threading.SpinLock();

        public InstanceSpecService()
        {
            Report.BeginTimed("registering instance specs");
            var instanceSpecTypes = JalladorExtensibility.GetAllClassesInheritingFrom(typeof(InstanceSpec)).ToArray();
            foreach (var t in instanceSpecTypes)
            {
                if (!t.Name.EndsWith("Spec")) throw new Exception("InstanceSpec naming error: " + t.FullName);
                // Drops the four characters of Spec, e.g. Jallador.SceneGraph.BoxSpec becomes
                // Jallador.SceneGraph.Box; a later type with the same stem replaces the earlier
                // one.
                var typeName = t.FullName.Remove(t.FullName.Length - 4);
                m_types[typeName] = t;
            }
            Report.End();
        }

        /// <summary>
        /// Only the first request returns the newly created spec itself; later requests get a new
        /// InstanceSpec constructed with the cached one as parent, and unregistered types yield
        /// null. The spin lock guards both dictionaries, and Exit runs only if Enter took the lock.
        /// </summary>
        public InstanceSpec GetSpec(Type t)
        {
            var typeName = t.FullName;
            bool lockTaken = false;
            try { m_spinLock.Enter(ref lockTaken);
                InstanceSpec spec = null;
                InstanceSpec cachedSpec;
                if (m_specs.TryGetValue(typeName, out cachedSpec)) { spec = new InstanceSpec(cachedSpec); }
                else
                {
                    Type type;
                    if (m_types.TryGetValue(typeName, out type))
                    {
                        var newSpec = (InstanceSpec)Activator.CreateInstance(type);
                        m_specs[typeName] = newSpec;
                        spec = newSpec;
                    }
                }

                return spec;
            }
            finally { if (lockTaken) m_spinLock.Exit(); }		
        }
    }
}
