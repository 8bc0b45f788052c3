/*
 * An abstract instance whose map values are read as typed settings, where any value may be a
 * ParameterGenerator that gives a new value on every read. The plain getters cast the stored
 * object. The string getters parse stored or generated text. GetProperty lets a PresetInstance
 * override a value by name.
 */
using Jallador.Algodat;
using Jallador.Math;

namespace Jallador.SceneGraph
{
    #region Preset

    public abstract class Preset : Instance
    {
        #region Get Generic Values

        public T Get<T>(string key, T defaultValue)
        {
            object value;
            if (m_ht.TryGetValue(key, out value))
            {
                // A generator of the same T is asked for a new value on each call, so two reads
                // can differ. Any other value is cast, which throws InvalidCastException on a type
                // mismatch.
                var pg = value as ParameterGenerator<T>;
                return pg != null ? pg.GetNewValue() : (T)value;
            }
            return defaultValue;
        }

        public T Get<T>(string key)
        {
            // A missing key yields default(T), such as 0 or null.
            return Get(key, default(T));
        }

        public T GetAs<T>(string key, T defaultValue) where T : class
        {
            object value;
            if (m_ht.TryGetValue(key, out value))
            {
                var pg = value as ParameterGenerator<T>;
                // Unlike Get, a stored value of another type gives null rather than an exception,
                // and not defaultValue.
                return pg != null ? pg.GetNewValue() : (value as T);
            }
            return defaultValue;
        }

        public T GetAs<T>(string key) where T : class
        {
            return GetAs(key, default(T));
        }

        #endregion

        #region Get Numerical Values From Strings

        /// <summary>
        /// The string getters below share one pattern. They take a
        /// ParameterGenerator&lt;string&gt;'s new value, or cast the stored object to string, and
        /// then parse it with CultureIO. A non-string value throws on the cast, and unparsable text
        /// throws from Parse.
        /// </summary>
        public int GetIntFromString(string key, int defaultValue)
        {
            object value;
            if (m_ht.TryGetValue(key, out value))
            {
                var pg = value as ParameterGenerator<string>;
                string valueStr;
                if (pg != null)
                {
                    valueStr = pg.GetNewValue();
                }
                else
                {
                    valueStr = (string)value;
                }

                return int.Parse(valueStr, CultureIO);
            }
            return defaultValue;
        }

        public long GetLongFromString(string key, long defaultValue)
        {
            object value;
            if (m_ht.TryGetValue(key, out value))
            {
                var pg = value as ParameterGenerator<string>;
                string valueStr;
                if (pg != null)
                {
                    valueStr = pg.GetNewValue();
                }
                else
                {
                    valueStr = (string)value;
                }

                return long.Parse(valueStr, CultureIO);
            }
            return defaultValue;
        }

        public float GetFloatFromString(string key, float defaultValue)
        {
            object value;
            if (m_ht.TryGetValue(key, out value))
            {
                var pg = value as ParameterGenerator<string>;
                string valueStr;
                if (pg != null)
                {
                    valueStr = pg.GetNewValue();
                }
                else
                {
                    valueStr = (string)value;
                }

                return float.Parse(valueStr, CultureIO);
            }
            return defaultValue;
        }

        public double GetDoubleFromString(string key, double defaultValue)
        {
            object value;
            if (m_ht.TryGetValue(key, out value))
            {
                var pg = value as ParameterGenerator<string>;
                string valueStr;
                if (pg != null)
                {
                    valueStr = pg.GetNewValue();
                }
                else
                {
                    valueStr = (string)value;
                }

                return double.Parse(valueStr, CultureIO);
            }
            return defaultValue;
        }

        public C3f GetC3fFromString(string key, C3f defaultValue)
        {
            object value;
            if (m_ht.TryGetValue(key, out value))
            {
                var pg = value as ParameterGenerator<string>;
                string valueStr;
                if (pg != null)
                {
                    valueStr = pg.GetNewValue();
                }
                else
                {
                    valueStr = (string)value;
                }

                return C3f.Parse(valueStr, CultureIO);
            }
            return defaultValue;
        }

        public C4f GetC4fFromString(string key, C4f defaultValue)
        {
            object value;
            if (m_ht.TryGetValue(key, out value))
            {
                var pg = value as ParameterGenerator<string>;
                string valueStr;
                if (pg != null)
                {
                    valueStr = pg.GetNewValue();
                }
                else
                {
                    valueStr = (string)value;
                }

                return C4f.Parse(valueStr, CultureIO);
            }
            return defaultValue;
        }

        #endregion

        #region Property From Particle Custom Properties

        public T GetProperty<T>(string propertyName, PresetInstance pInstance)
        {
            object value;
            // A value found in the preset instance wins and is cast to T. Otherwise the preset's
            // own value is read through Get, so a missing key gives default(T).
            return pInstance.TryGetValue(propertyName, out value) ? (T) value : Get<T>(propertyName);
        }

        #endregion

        /// <summary>
        /// Subclasses create the PresetInstance whose values GetProperty consults first.
        /// </summary>
        public abstract PresetInstance CreatePresetInstance();
    }

    #endregion
}
