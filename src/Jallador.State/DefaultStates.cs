/*
 * Maps a runtime type to the IState type that represents its values, and builds and initialises
 * such states. Create tries the shared table first, then falls back to EditableInstance for
 * subclasses of Instance and to ValueState<int> for enums, and otherwise yields null.
 * CreateAndInit adds a call to Init with the value itself, and Register changes the table that
 * every later Create call reads.
 */
namespace Jallador.State
{
    using System;
    using System.Collections.Generic;
    using Jallador.Math;
    using Jallador.Runtime;
    using Jallador.Base;
    using Jallador.SceneGraph;
    using Jallador.Algodat;

    public static class DefaultStates
    {
        /// <summary>
        /// Keys are matched by exact Type equality, so a class derived from List&lt;int&gt; finds
        /// no entry, and array and List&lt;T&gt; keys cover only the element types listed here.
        /// Each state type is built through Activator.CreateInstance, so it needs a public
        /// parameterless constructor and must implement IState.
        /// </summary>
        private static Dictionary<Type, Type> m_dict = new Dictionary<Type, Type>
            {
                { typeof(sbyte),    typeof(ValueState<sbyte>) },
                { typeof(short),    typeof(ValueState<short>) },
                { typeof(int),      typeof(ValueState<int>) },
                { typeof(long),     typeof(ValueState<long>) },
                { typeof(byte),     typeof(ValueState<byte>) },
                { typeof(ushort),   typeof(ValueState<ushort>) },
                { typeof(uint),     typeof(ValueState<uint>) },
                { typeof(ulong),    typeof(ValueState<ulong>) },
                { typeof(float),    typeof(ValueState<float>) },
                { typeof(double),   typeof(ValueState<double>) },
                { typeof(decimal),  typeof(ValueState<decimal>) },
                { typeof(bool),     typeof(ValueState<bool>) },
                { typeof(char),     typeof(ValueState<char>) },

                { typeof(Fraction), typeof(ValueState<Fraction>) },

                { typeof(string),   typeof(StringState) },

                { typeof(Guid),     typeof(ValueState<Guid>) },

                { typeof(V2i),      typeof(ValueState<V2i>) },
                { typeof(V2d),      typeof(ValueState<V2d>) },
                { typeof(V3d),      typeof(ValueState<V3d>) },
                { typeof(C4b),      typeof(ValueState<C4b>) },

                { typeof(Box2d),    typeof(ValueState<Box2d>) },
                { typeof(Box3d),    typeof(ValueState<Box3d>) },
                { typeof(Box2i),    typeof(ValueState<Box2i>) },
                { typeof(Box3i),    typeof(ValueState<Box3i>) },

                { typeof(Trafo3d),          typeof(ValueState<Trafo3d>) },
                { typeof(RigidTrafo3d),     typeof(ValueState<RigidTrafo3d>) },
                { typeof(SimilarityTrafo3d),typeof(ValueState<SimilarityTrafo3d>) },
                { typeof(Triangle3d),       typeof(ValueState<Triangle3d>) },
                { typeof(M33d),             typeof(ValueState<M33d>) },

                { typeof(int[]),    typeof(ArrayState<int>) },

                { typeof(float[]),  typeof(ArrayState<float>) },

                { typeof(double[]), typeof(ArrayState<double>) },

                { typeof(Guid[]),   typeof(ArrayState<Guid>) },

                { typeof(bool[]),   typeof(ArrayState<bool>) },

                { typeof(string[]), typeof(ArrayState<string>) },

                { typeof(Triangle3d[]), typeof(ArrayState<Triangle3d>) },

                { typeof(V3d[]),           typeof(ArrayState<V3d>) },
                { typeof(RigidTrafo3d[]),  typeof(ArrayState<RigidTrafo3d>) },
                { typeof(Trafo3d[]),       typeof(ArrayState<Trafo3d>) },

                { typeof(List<int>),    typeof(ListState<int>) },

                { typeof(List<float>),  typeof(ListState<float>) },

                { typeof(List<double>), typeof(ListState<double>) },

                { typeof(List<Guid>),   typeof(ListState<Guid>) },

                { typeof(List<bool>),   typeof(ListState<bool>) },

                { typeof(List<string>), typeof(ListState<string>) },

                { typeof(Tags),         typeof(TagsState) }
            };

        static DefaultStates()
        {
        }

        /// <summary>
        /// Adds a mapping or replaces the existing one for objectType, because the indexer
        /// overwrites instead of throwing on a duplicate key; every later Create for that exact
        /// type then builds the new state type.
        /// </summary>
        public static void Register(Type objectType, Type stateType)
        {
            m_dict[objectType] = stateType;
        }

        /// <summary>
        /// Returns the first rule that applies, or null when none does: the table entry for the
        /// exact type, then EditableInstance for types strictly derived from Instance (Instance
        /// itself does not qualify), then ValueState&lt;int&gt; for any enum.
        /// </summary>
        public static IState Create(Type objectType)
        {
            IState state = null;
            if (m_dict.ContainsKey(objectType))
            {
                state = (IState)Activator.CreateInstance(m_dict[objectType]);
            }
            else if (objectType.IsSubclassOf(typeof(Instance)))
            {
                state = new EditableInstance();
            }
            else if (objectType.IsEnum)
            {
                // The enum's underlying type is not consulted, so every enum gets a
                // ValueState<int>.
                state = Activator.CreateInstance(typeof(ValueState<int>)) as IState;
            }

            return state;
        }

        /// <summary>
        /// Uses the runtime type of defaultValue rather than a declared type, so an int[] passed as
        /// object yields an ArrayState&lt;int&gt;; a null argument fails at GetType. Init runs only
        /// when a state was created, and an unmapped type hands null back to the caller.
        /// </summary>
        public static IState CreateAndInit(object defaultValue)
        {
            var state = DefaultStates.Create(defaultValue.GetType());
            if (state != null)
            {
                state.Init(defaultValue);
            }

            return state;
        }
    }
}
