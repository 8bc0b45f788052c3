/*
 * Builds, once per process, the default table mapping an instance type's Identifier string to the
 * Rule that creates that instance's IRule. The static constructor scans the classes implementing
 * IRule and reads each one's RuleAttribute to find the target instance type. It then picks a
 * creator: a [RuleCreator] method, else a public method named Creator, else a wrapper calling a
 * constructor that takes the instance and the traversal. Copy gives a caller its own editable
 * table, which RuleMapAttribute can install for a subtree.
 */
using Jallador.Algodat;
using System;
using System.Linq;
using Jallador.Runtime;
using System.Collections.Generic;
using System.Reflection;

namespace Jallador.SceneGraph
{
    public class RuleMap : Dictionary<string, Rule>
    {
        #region Constructors
        public RuleMap()
            : base()
        {
        }

        public RuleMap(RuleMap ruleMap)
            : base(ruleMap)
        {
        }
        #endregion

        #region Methods
        public RuleMap Copy()
        {
            return new RuleMap(this);
        }
        #endregion

        #region SceneGraph

        /// <summary>
        /// The field initializer runs before the static constructor body, so the map exists when
        /// registration fills it.
        /// </summary>
        public static RuleMap DefaultRenderingRules = new RuleMap();

        /// <summary>
        /// Touching the static field here runs the static constructor if it has not run yet, so
        /// calling Init triggers rule registration.
        /// </summary>
        [Execute]
        public static void Init()
        {
            if (DefaultRenderingRules == null) throw new Exception("Contradiction");
        }

        static RuleMap()
        {
            var ruleTypes = JalladorExtensibility.GetAllClassesImplementingInterface(typeof(IRule)).ToArray();

            Report.BeginTimed(4, "registering rules");

            foreach (var ruleType in ruleTypes)
            {
                RuleCreator ruleCreator = null;

                {
                    var type = ruleType;
                    if (!type.IsAbstract)
                    {
                        var ruleAttributes = type.GetCustomAttributes(typeof(RuleAttribute), true);
                        // Inherited attributes are included, so a RuleAttribute on a base class
                        // counts; zero or several attributes skip the type with a log line instead
                        // of failing.
                        if (ruleAttributes.Length != 1)
                        {
                            Report.Line(4, "{0} has no RuleAttribute", type.Name);
                            continue;
                        }
                        var ruleAttribute = (RuleAttribute)ruleAttributes[0];

                        // GetField without FlattenHierarchy does not return static fields declared
                        // on base types, so each instance type must declare its own public
                        // Identifier, as PresetInstance does with new const.
                        var field = ruleAttribute.InstanceType.GetField("Identifier");
                        if (field == null) throw new Exception(string.Format("Instance {0} misses the attribute Identifier!", ruleAttribute.InstanceType.Name));

                        var identifier = (string)field.GetValue(null);
                        if (string.IsNullOrEmpty(identifier)) throw new Exception();

                        // Takes the first public method carrying exactly one RuleCreatorAttribute.
                        var m = type.GetMethods().Select(mi => new { mi, a = mi.GetCustomAttributes(typeof(RuleCreatorAttribute), true) }).Where(a => a.a.Length == 1).Select(a => a.mi).FirstOrDefault();
                        if (m != null)
                        {
                            try
                            {
                                // With throwOnBindFailure false, a method whose signature does not
                                // match RuleCreator yields null rather than an exception, so the
                                // lookup below still tries a method named Creator.
                                ruleCreator = (RuleCreator)Delegate.CreateDelegate(typeof(RuleCreator), m, false);
                                Report.Line(4, "[rule] {0} (decorated with [RuleCreator])", identifier);

                            }
                            catch (Exception e)
                            {
                                Report.Warn("{0}", e);
                                throw (e);
                            }
                        }

                        if (ruleCreator == null)
                        {
                            var creatorMethod = type.GetMethod("Creator");
                            if (creatorMethod != null)
                            {
                                try
                                {
                                    ruleCreator = (RuleCreator)Delegate.CreateDelegate(typeof(RuleCreator), creatorMethod, false);
                                    if (ruleCreator != null)
                                    {
                                        Report.Line(4, "[rule] {0} (static method 'Creator')", identifier);
                                    }
                                }
                                catch (Exception e)
                                {
                                    Report.Warn("{0}", e);
                                    throw (e);
                                }
                            }
                        }

                        if (ruleCreator == null)
                        {
                            // type and ruleAttribute are locals of this iteration, so each lambda
                            // keeps its own rule type; the constructor is chosen at call time for
                            // the arguments (instance, traversal), and key and args are not passed
                            // on.
                            ruleCreator = ((instance, key, traversal, args) =>
                            {
                                try
                                {
                                    return (IRule)Activator.CreateInstance(type, instance, traversal);
                                }
                                catch (Exception e)
                                {
                                    var msg = "The constructor of rule " + type.Name + " threw an exception." + Environment.NewLine +
                                    "You can see the original exception in the InnerException field. " + Environment.NewLine +
                                    "If you can not easily identify the problem, you should add " + Environment.NewLine +
                                    "an explicit creator function to your rule, which will then break " + Environment.NewLine +
                                    "with the real exception into the debugger. Your creator function " + Environment.NewLine +
                                    "should look like this: " + Environment.NewLine + Environment.NewLine +
                                    "public static IRule Creator(IInstance instance, InstanceKey key, " + Environment.NewLine +
                                    "AbstractTraversal traversal, object parameters)" + Environment.NewLine +
                                    "{" + Environment.NewLine +
                                    "    return new " + type.Name + "((" + ruleAttribute.InstanceType.Name + ")instance, traversal);" + Environment.NewLine +
                                    "}" + Environment.NewLine;

                                    // Activator wraps a throwing constructor in
                                    // TargetInvocationException, so its inner exception is the
                                    // constructor's own; failures without one, such as no matching
                                    // constructor, are wrapped as they are.
                                    throw new Exception(msg, e.InnerException ?? e);
                                }
                            });

                            Report.Line(4, "[rule] {0}", identifier);
                        }

                        if (ruleCreator == null) throw new Exception("static RuleMap()");

                        // Assignment rather than Add, so if two rules name the same instance type
                        // the one enumerated last wins; the Rule gets an empty parameter array.
                        DefaultRenderingRules[identifier] = new Rule(ruleCreator);
                    }
                }
            }

            Report.End(4, "registering rules");
        }
        #endregion


    }
}
