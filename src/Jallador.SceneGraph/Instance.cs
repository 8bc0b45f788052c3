/*
 * A named, map-backed scene-graph node that, when traversed, finds or creates the rule for its
 * type and runs the traversal through that rule. The name is kept both as a string and as a
 * Symbol. The Symbol keys the traversal's instance cache. Only the string is field-coded, so Awake
 * rebuilds the Symbol after loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using Jallador.Algodat;
using Jallador.Rendering;
using Jallador.Runtime;

namespace Jallador.SceneGraph
{
    #region IInstance

    public class Instance : Map, ISg, IInstance, IFieldCodeable, IAwakeable
    {
        #region Constructors

        public Instance() {}

        /// <summary>
        /// A fresh GUID string becomes the name, so each instance built this way gets its own cache
        /// key.
        /// </summary>
        public Instance(string typeName)
            : base(typeName)
        {
            m_instanceName = System.Guid.NewGuid().ToString();
            m_instanceNameAsSymbol = Symbol.Create(m_instanceName);
        }

        public Instance(string typeName, string instanceName)
            : base(typeName)
        {
            m_instanceName = instanceName;
            m_instanceNameAsSymbol = Symbol.Create(m_instanceName);
        }

        /// <summary>
        /// Copies an existing instance with overriding values, but under a new GUID name, so it
        /// does not share the original's cache entry.
        /// </summary>
        public Instance(Instance instance, Dictionary<string, object> overrides)
            : base(instance, overrides)
        {
            m_instanceName = System.Guid.NewGuid().ToString();
            m_instanceNameAsSymbol = Symbol.Create(m_instanceName);
        }

        public Instance(Instance instance, Dictionary<string, object> overrides, string instanceName)
            : base(instance, overrides)
        {
            m_instanceName = instanceName;
            m_instanceNameAsSymbol = Symbol.Create(m_instanceName);
        }

        #endregion

        #region Public Functions

        public virtual void ResetToDefaults()
        {
            // overwrite this function to set defaults explicitly
        }

        #endregion

        #region IInstance Members

        private string m_instanceName;
        public string InstanceName
        {
            get { return m_instanceName; }
            // Setting the name also rebuilds the Symbol, keeping both forms in step.
            set { m_instanceName = value; m_instanceNameAsSymbol = Symbol.Create(value); }
        }

        private Symbol m_instanceNameAsSymbol;
        public Symbol InstanceNameAsSymbol
        {
            get { return m_instanceNameAsSymbol; }
        }

        #endregion

        #region ITraversable Members

        public TResult Traverse<TInterface, TTraversal, TResult>(TTraversal traversal, Func<TInterface, TTraversal, TResult> fun)
            where TInterface : class
            where TTraversal : GenericTraversal<TInterface, TTraversal, TResult>
        {
            var isUsePathType = traversal.State.UsePathForType.Contains(m_typeName);

            InstanceValue instanceValue;
            var path = traversal.State.Path;
            // The key pairs the name Symbol with the traversal's last path.
            var instanceKey = new InstanceKey(m_instanceNameAsSymbol, path.LastPath);
            var instanceCache = traversal.InstanceCache;

            var cacheResult = instanceCache.TryGetValue(m_instanceNameAsSymbol, instanceKey, isUsePathType, out instanceValue);
            IRule rule;
            if (!cacheResult.RuleExists)
            {
                // With no cached rule and rule creation not allowed, the callback is never run and
                // the traversal's default result is returned.
                if (!traversal.State.AllowRulesCreation) return traversal.DefaultResult();
                var ruleData = traversal.RuleMap[m_typeName];
                rule = ruleData.Creator(this, instanceKey, traversal, ruleData.Parameters);
                rule.InitForPath(traversal);
                // A new rule is initialized for the current path and then cached with a reference
                // count of 1.
                instanceValue = new InstanceValue { ReferenceCount = 1, Rule = rule, };
                instanceCache.Add(m_instanceNameAsSymbol, path, isUsePathType, instanceValue);
            }
            else
            {
                rule = instanceValue.Rule;
                // A cached rule that still needs initialization for this path is moved into the
                // path cache and initialized. This happens only when rule creation is allowed;
                // otherwise the rule is used as found.
                if (cacheResult.InitializationRequired && traversal.State.AllowRulesCreation)
                {
                    instanceCache.TransferToPathCache(m_instanceNameAsSymbol, instanceValue, path);
                    rule.InitForPath(traversal);
                }
            }

            // This push and the pop below stay paired around the rule call.
            traversal.State.ScopeStackPush(m_typeNameAsSymbol, rule);
            TResult result;
            // If the rule itself implements the traversal's interface, the callback runs on it
            // directly. Otherwise SetParameters is called on the rule, and the traversal continues
            // through the result.
            var ruleAsInterface = rule as TInterface;
            if (ruleAsInterface != null)
            {
                result = fun(ruleAsInterface, traversal);
            }
            else
            {
                result = rule.SetParameters(traversal).Traverse(traversal, fun);
            }

            traversal.State.ScopeStackPop(m_typeNameAsSymbol);
            return result;
        }

        #endregion

        #region IFieldCodeable Members

        public IEnumerable<FieldCoder> GetFieldCoders()
        {
            // Appends the instance name, under code 0, to the base map's field coders.
            return base.GetFieldCoders().Base().Concat(new[]
            {
                new FieldCoder(0, nameof(InstanceName), (c,o) => c.Code(ref ((Instance)o).m_instanceName)),
            });
        }
        #endregion

        #region INode Members

        public virtual IEnumerable<INode> SubNodes
        {
            get
            {
                // Yields each map value that is an INode and skips all others.
                foreach (var value in m_ht.Values)
                {
                    var node = value as INode;
                    if (node != null)
                        yield return node;
                }
            }
        }

        public override int GetHashCode()
        {
            return HashCode.GetCombinedWithDefaultZero(TypeName, InstanceName);
        }

        #endregion

        #region IAwakeable Members

        /// <summary>
        /// Needed after field decoding, because only the name string is coded.
        /// </summary>
        public virtual void Awake()
        {
            m_instanceNameAsSymbol = Symbol.Create(m_instanceName);
        }

        #endregion
    }
    
    #endregion
}
