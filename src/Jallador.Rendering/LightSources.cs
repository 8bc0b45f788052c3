using Jallador.Math;
using Jallador.Runtime;
using System.Collections.Generic;
using System.Linq;

namespace Jallador.Rendering
{
    /// <summary>
    /// One stack per light type, plus a fixed-length cache per type that is rebuilt only when that
    /// type's generation counter differs from the value recorded at the last rebuild.
    /// </summary>
    public class LightSources
    {
        #region Constructor

        public LightSources()
        {
            // turn off double sided lighting on default
            m_doubleSidedLighting = false;

            // turn on enabled state on default
            m_enabled = true;
        }

        #endregion

        #region Fields

        private bool m_enabled;
        private SymbolDict<ILightSource> m_namedLights = new SymbolDict<ILightSource>();
        private bool m_doubleSidedLighting;

        #endregion
 
        #region Methods

        /// <summary>
        /// Pushes a light onto the internal light-stack.
        /// </summary>
        /// <param name="light">The light to be pushed</param>
        public void Push( ILightSource light )
        {
            // The cast must match the concrete light class, or it throws. A light whose type has
            // no case here is never stacked but is still registered by name.
            switch (light.LightSourceType)
            {
                case LightSourceType.Directional:
                    m_dirLightsGeneration++;
                    DirectionalLights.Push((DirectionalLight)light);
                    break;
                case LightSourceType.Point:
                    m_pointLightsGeneration++;
                    PointLights.Push((PointLight)light);
                    break;
                case LightSourceType.Spot:
                    m_spotLightsGeneration++;
                    SpotLights.Push((SpotLight)light);
                    break;
            }

            // A later light with the same name shadows the earlier one until it is popped.
            if (light.Name != null)
                m_namedLights[light.Name] = light;
        }

        /// <summary>
        /// Pops a light from the internal light-stack.
        /// </summary>
        /// <param name="light">The light to be popped</param>
        public void Pop( ILightSource light )
        {
            // The top of the matching stack is removed whether or not it is the given light, so
            // lights must be popped in reverse push order.
            switch (light.LightSourceType)
            {
                case LightSourceType.Directional:
                    DirectionalLights.Pop();
                    m_dirLightsGeneration++;
                    break;
                case LightSourceType.Point:
                    PointLights.Pop();
                    m_pointLightsGeneration++;
                    break;
                case LightSourceType.Spot:
                    SpotLights.Pop();
                    m_spotLightsGeneration++;
                    break;
            }

            if (light.Name != null)
            {
                m_namedLights.Remove(light.Name);
                // The name is restored to the nearest remaining light that carries it. Stacks
                // enumerate top first, and the types are searched in the order directional, point,
                // spot.
                foreach (var outer in DirectionalLights.Cast<ILightSource>().Concat(PointLights.Cast<ILightSource>()).Concat(SpotLights.Cast<ILightSource>()))
                    if (outer.Name == light.Name) { m_namedLights[light.Name] = outer; break; }
            }
        }

        /// <summary>
        /// Get the light from the internal light-stack by name. 
        /// Warning: If multiple lights share the same name, this method can not be used to obtain all occurences. 
        /// </summary>
        /// <param name="name">The symbol identifying the light</param>
        /// <returns>Returns the light by name, or null if no incarnation of this light is pushed.</returns>
        public ILightSource GetLightByName(Symbol name)
        {
            ILightSource light;
            // On a miss, TryGetValue leaves light null, so an unknown name returns null.
            m_namedLights.TryGetValue(name, out light);
            return light;
        }

        /// <summary>
        /// Empty all light stacks and clear all caches.
        /// </summary>
        public void RemoveAll()
        {
            // Emptying the caches makes their Count 0, and the generation bumps below force a
            // rebuild on the next request even when count is 0.
            m_dirLightCache.Clear();
            m_pointLightCache.Clear();
            m_spotLightCache.Clear();

            DirectionalLights.Clear();
            PointLights.Clear();
            SpotLights.Clear();
            m_namedLights = new SymbolDict<ILightSource>();

            m_dirLightsGeneration++;
            m_pointLightsGeneration++;
            m_spotLightsGeneration++;
        }

        /// <summary>
        /// Query if the n'th directional light is enabled
        /// </summary>
        /// <param name="index">index of the directional light</param>
        /// <returns>True if directional ligthing is available</returns>
        public bool IsDirectionalLightEnabled(int index)
        {
            // Entries are counted from the top of the stack. Any index at or beyond the pushed
            // count returns false, and a negative index returns true.
            return DirectionalLights.Count > index;
        }

        /// <summary>
        /// define correct maximum of directional lights this LightSources instance should represent
        /// No extra allocation will take place if that count remains constant through all calls
        /// </summary>
        /// <param name="count">the number of directional lights</param>
        public void SetDirectionalLightsMaxCount(int count)
        {
            // A requested count that differs from the cached length forces a rebuild even without
            // a push or pop. For example, after caching 4 slots, a request for 2 rebuilds, and a
            // request for 4 rebuilds again.
            if (m_dirLightCache.Count != count)
                m_dirLightsGeneration++;

            // While the count and generation are unchanged, the same list and arrays are returned
            // and nothing is allocated.
            if (m_dirLightsCacheGeneration != m_dirLightsGeneration)
            {
                int currentLights = DirectionalLights.Count;
                Stack<DirectionalLight> dirLights = this.DirectionalLights;

                // Stack enumeration starts at the top, so slot 0 is the most recently pushed
                // light. A smaller count drops the oldest lights. A larger count pads with default
                // values; for example, 2 lights and count 4 give the 2 lights followed by 2
                // default slots.
                if (count == currentLights)
                    m_dirLightCache = dirLights.ToList();
                else if (count < currentLights)
                    m_dirLightCache = dirLights.TakeToList(count);
                else
                {
                    m_dirLightCache = new List<DirectionalLight>();
                    m_dirLightCache.AddRange(dirLights);
                    ListFun.AddRange(m_dirLightCache, default(DirectionalLight), count - currentLights);
                }

                // The derived arrays have one entry per cache slot in the same order, so index i
                // refers to the same light in every array.
                m_dirLightDirCache =
                    (from l in m_dirLightCache
                     select l.Direction).ToArray();
                m_dirLightColorCache =
                    (from l in m_dirLightCache
                     select l.Color).ToArray();

                // Recording the generation marks the cache as current until the next push, pop,
                // RemoveAll or count change.
                m_dirLightsCacheGeneration = m_dirLightsGeneration;
            }
        }
        /// <summary>
        /// Return the internal order of directional lights
        /// </summary>
        public List<DirectionalLight> GetDirectionalLights(int count)
        {
            // The cached instance itself is returned. A rebuild replaces it with a new object, so
            // holders of an earlier result keep the old contents.
            SetDirectionalLightsMaxCount(count);
            return m_dirLightCache;
        }
        /// <summary>
        /// define correct maximum of directional lights this LightSources instance should represent
        /// No extra allocation will take place if that count remains constant through all calls
        /// </summary>
        /// <param name="count">the number of directional lights</param>
        public V3d[] GetDirectionalLightsDir(int count)
        {
            SetDirectionalLightsMaxCount(count);
            return m_dirLightDirCache;
        }
        /// <summary>
        /// define correct maximum of directional lights this LightSources instance should represent
        /// No extra allocation will take place if that count remains constant through all calls
        /// </summary>
        /// <param name="count">the number of directional lights</param>
        public C4f[] GetDirectionalLightsColor(int count)
        {
            SetDirectionalLightsMaxCount(count);
            return m_dirLightColorCache;
        }

        /// <summary>
        /// define correct maximum of point lights this LightSources instance should represent
        /// if point lights are pushed later, new default lights will be filled into the cache so the maxCount is not violated
        /// No extra allocation will take place if the count remains constant through all calls
        /// </summary>
        /// <param name="count">the number of points lights</param>
        public void SetPointLightsMaxCount(int count)
        {
            if (m_pointLightCache.Count != count)
                m_pointLightsGeneration++;

            if (m_pointLightsCacheGeneration != m_pointLightsGeneration)
            {
                int currentLights = PointLights.Count;
                Stack<PointLight> pointLights = this.PointLights;

                if (count == currentLights)
                    m_pointLightCache = pointLights.ToList();
                else if (count < currentLights)
                    m_pointLightCache = pointLights.TakeToList(count);
                else
                {
                    m_pointLightCache = new List<PointLight>();
                    m_pointLightCache.AddRange(pointLights);
                    ListFun.AddRange(m_pointLightCache, default(PointLight), count - currentLights);
                }

                m_pointLightPosCache =
                    (from l in m_pointLightCache
                     select l.Position).ToArray();
                m_pointLightColorCache =
                    (from l in m_pointLightCache
                     select l.Color).ToArray();

                m_pointLightsCacheGeneration = m_pointLightsGeneration;
            }
        }
        /// <summary>
        /// Return the internal order of point lights
        /// </summary>
        public List<PointLight> GetPointLights(int count)
        {
            SetPointLightsMaxCount(count);
            return m_pointLightCache;
        }
        /// <summary>
        /// define correct maximum of point lights this LightSources instance should represent
        /// if point lights are pushed later, new default lights will be filled into the cache so the maxCount is not violated
        /// No extra allocation will take place if the count remains constant through all calls
        /// </summary>
        /// <param name="count">the number of points lights</param>
        public V3d[] GetPointLightsPos(int count)
        {
            SetPointLightsMaxCount(count);
            return m_pointLightPosCache;
        }
        /// <summary>
        /// define correct maximum of point lights this LightSources instance should represent
        /// if point lights are pushed later, new default lights will be filled into the cache so the maxCount is not violated
        /// No extra allocation will take place if the count remains constant through all calls
        /// </summary>
        /// <param name="count">the number of points lights</param>
        public C4f[] GetPointLightsColor(int count)
        {
            SetPointLightsMaxCount(count);
            return m_pointLightColorCache;
        }

        /// <summary>
        /// define correct maximum of spot lights this LightSources instance should represent
        /// No extra allocation will take place if that count remains constant through all calls
        /// </summary>
        /// <param name="count">the number of spot lights</param>
        public void SetSpotLightsMaxCount(int count)
        {
            if (m_spotLightCache.Count != count)
                m_spotLightsGeneration++;

            if (m_spotLightsCacheGeneration != m_spotLightsGeneration)
            {
                int currentLights = SpotLights.Count;
                Stack<SpotLight> spotLights = this.SpotLights;

                if (count == currentLights)
                    m_spotLightCache = spotLights.ToList();
                else if (count < currentLights)
                    m_spotLightCache = spotLights.TakeToList(count);
                else
                {
                    m_spotLightCache = new List<SpotLight>();
                    m_spotLightCache.AddRange(spotLights);
                    ListFun.AddRange(m_spotLightCache, default(SpotLight), count - currentLights);
                }

                m_spotLightDirCache =
                    (from l in m_spotLightCache
                     select l.Direction).ToArray();
                m_spotLightPosCache =
                    (from l in m_spotLightCache
                     select l.Position).ToArray();
                m_spotLightColorCache =
                    (from l in m_spotLightCache
                     select l.Color).ToArray();
                // Theta and Phi are halved before the cosine. For example, Theta = π/2 stores
                // cos(π/4) ≈ 0.707. Falloff is passed through unchanged in Z.
                m_spotThetaPhiFalloffCache =
                    (from l in m_spotLightCache
                     select new V3d(
                         Fun.Cos(l.Theta * 0.5),
                         Fun.Cos(l.Phi * 0.5),
                         l.Falloff)).ToArray();

                m_spotLightsCacheGeneration = m_spotLightsGeneration;
            }
        }
        /// <summary>
        /// Return the internal order of spot lights
        /// </summary>
        public List<SpotLight> GetSpotLights(int count)
        {
            SetSpotLightsMaxCount(count);
            return m_spotLightCache;
        }
        /// <summary>
        /// define correct maximum of spot lights this LightSources instance should represent
        /// No extra allocation will take place if that count remains constant through all calls
        /// </summary>
        /// <param name="count">the number of spot lights</param>
        public V3d[] GetSpotLightsPos(int count)
        {
            SetSpotLightsMaxCount(count);
            return m_spotLightPosCache;
        }
        /// <summary>
        /// define correct maximum of spot lights this LightSources instance should represent
        /// No extra allocation will take place if that count remains constant through all calls
        /// </summary>
        /// <param name="count">the number of spot lights</param>
        public V3d[] GetSpotLightsDir(int count)
        {
            SetSpotLightsMaxCount(count);
            return m_spotLightDirCache;
        }
        /// <summary>
        /// define correct maximum of spot lights this LightSources instance should represent
        /// No extra allocation will take place if that count remains constant through all calls
        /// </summary>
        /// <param name="count">the number of spot lights</param>
        public C4f[] GetSpotLightsColor(int count)
        {
            SetSpotLightsMaxCount(count);
            return m_spotLightColorCache;
        }
        /// <summary>
        /// define correct maximum of spot lights this LightSources instance should represent
        /// </summary>
        /// <param name="count">the number of spot lights</param>
        public V3d[] GetSpotLightsThetaPhiFalloff(int count)
        {
            SetSpotLightsMaxCount(count);
            return m_spotThetaPhiFalloffCache;
        }
 
        #endregion

        #region Members

        public bool DoubleSided
        {
            set { m_doubleSidedLighting = value; }
            get { return m_doubleSidedLighting; }
        }

        public bool Enabled { set { m_enabled = value; } get { return m_enabled; } } 


        /// <summary>
        /// Changing these stacks directly bypasses the generation counters and the name table;
        /// Push, Pop and RemoveAll keep both in step.
        /// </summary>
        public System.Collections.Generic.Stack<DirectionalLight> DirectionalLights = new System.Collections.Generic.Stack<DirectionalLight>();

        V3d[] m_dirLightDirCache = null;

        C4f[] m_dirLightColorCache = null;

        /// <summary>
        /// The counters are compared only for inequality, so wrap-around in an unchecked context
        /// still marks a change.
        /// </summary>
        int m_dirLightsGeneration;

        int m_dirLightsCacheGeneration;

        List<DirectionalLight> m_dirLightCache = new List<DirectionalLight>();


        public Stack<PointLight> PointLights = new Stack<PointLight>();

        V3d[] m_pointLightPosCache = null;

        C4f[] m_pointLightColorCache = null;

        int m_pointLightsGeneration;

        int m_pointLightsCacheGeneration;

        List<PointLight> m_pointLightCache = new List<PointLight>();


        public Stack<SpotLight> SpotLights = new Stack<SpotLight>();

        V3d[] m_spotLightDirCache;

        V3d[] m_spotLightPosCache;

        C4f[] m_spotLightColorCache = null;

        V3d[] m_spotThetaPhiFalloffCache = null;

        int m_spotLightsGeneration;

        int m_spotLightsCacheGeneration;

        List<SpotLight> m_spotLightCache = new List<SpotLight>();

        private SymbolDict<SymbolDict<object>> m_lightsUserInfos = new SymbolDict<SymbolDict<object>>();

        #endregion
    }

    public static class LightSourceExtensions
    {
        public static void SetUserInfo<T>( this ILightSource light, Jallador.Runtime.Symbol valueKey, T value )
        {
            // The dictionary is created on first use, so lights that never get user info carry
            // none.
            if (light.UserValues == null)
                light.UserValues = new SymbolDict<object>();

            light.UserValues[valueKey] = value;
        }

        public static T GetUserInfo<T>( this ILightSource light, Jallador.Runtime.Symbol valueKey )
        {
            object val;
            // Returns default(T) when the light has no dictionary or no such key. The cast throws
            // if the stored object is not a T; a boxed value type must match exactly.
            if (light.UserValues != null && light.UserValues.TryGetValue( valueKey, out val ))
                return (T)val;

            return default(T);
        }
    }
}
