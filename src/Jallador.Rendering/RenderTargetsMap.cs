/*
 * Maps string keys to render targets and singles out one of them as the default.
 * DefaultRenderTarget reads and writes the entry stored under DefaultKey, which starts as
 * "ImageOutput".
 */
using System.Collections.Generic;

namespace Jallador.Rendering
{
    public class RenderTargetsMap : Dictionary<string, IRenderTarget>
    {
        #region Constructors/Destructors

        public RenderTargetsMap(Dictionary<string, IRenderTarget> source)
            : base(source)
        {
        }

        public RenderTargetsMap()
        {
        }

        #endregion

        #region Properties

        public IRenderTarget DefaultRenderTarget
        {
            get
            {
                // Uses the dictionary indexer, so reading throws KeyNotFoundException until a
                // target has been stored under the current default key.
                return this[m_defaultKey];
            }
            set
            {
                this[m_defaultKey] = value;
            }
        }



        string m_defaultKey = Property.ImageOutput;
        public string DefaultKey
        {
            get
            {
                return m_defaultKey;
            }
            set
            {
                // Changing the key moves no entries; DefaultRenderTarget afterwards resolves to
                // whatever is stored under the new key.
                m_defaultKey = value;
            }
        }

        public static class Property
        {
            // Output
            public const string ImageOutput = "ImageOutput";
        }

        #endregion
    }
}
