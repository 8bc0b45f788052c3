using System.Collections.Generic;

using Jallador.Runtime;
using System.IO;

namespace Jallador.Rendering
{
    /// <summary>
    /// Holds a shader file path and an include directory, and flags when the shader built from them
    /// must be rebuilt. Only the two strings are coded by GetFieldCoders.
    /// </summary>
    [RegisterTypeInfo]
    public class CustomShaderSource : IFieldCodeable
    {
        #region Construction

        public CustomShaderSource()
        {
            m_shaderPath = null;
            m_shaderSourceIncludeBaseDir = null;
        }
        /// <summary>
        /// shaderPath must be non-null and non-empty. With no includeBaseDir, the folder containing
        /// shaderPath is used if it exists; otherwise the include directory stays null.
        /// </summary>
        public CustomShaderSource(string shaderPath, string includeBaseDir = null)
        {
            Requires.That(shaderPath != null && shaderPath != "");

            if (includeBaseDir == null)
            {
                // Parent of a file path is its containing folder, so "shaders/a.glsl" gives
                // ".../shaders".
                DirectoryInfo shaderDir = new DirectoryInfo(shaderPath);
                if (shaderDir.Parent.Exists)
                    includeBaseDir = shaderDir.Parent.FullName;
            }

            this.ShaderPath = shaderPath;
            this.ShaderSourceIncludeBaseDir = includeBaseDir;
            // Both setters above raise the flag, so it is cleared here and a new source starts
            // with no pending update.
            this.m_updateRequired = false;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Used to determine if an update of the associated shader is required.
        /// </summary>
        public bool UpdateRequired { get { return this.m_updateRequired; } }

        /// <summary>
        /// Resets the update flag. To be called from the object using the shader source. Not meant to be called from the user!
        /// </summary>
        public void HasBeenUpdated()
        {
            this.m_updateRequired = false;
        }
        /// <summary>
        /// Call this to force an update on the associated shader.
        /// </summary>
        public void Update()
        {
            this.m_updateRequired = true;
        }


        string m_shaderPath;
        public string ShaderPath
        {
            get
            {
                return m_shaderPath;
            }
            set
            {
                m_shaderPath = value;
                // Any assignment raises the flag, even one with an unchanged value.
                this.m_updateRequired = true;
            }
        }


        string m_shaderSourceIncludeBaseDir;
        /// <summary>
        /// Specifies the base path used to search for include/import files required by the shader.
        /// </summary>
        public string ShaderSourceIncludeBaseDir
        {
            get
            {
                return m_shaderSourceIncludeBaseDir;
            }
            set
            {
                m_shaderSourceIncludeBaseDir = value;
                this.m_updateRequired = true;
            }
        }

        #endregion


        #region IFieldCodeable Members

        bool m_updateRequired;

        /// <summary>
        /// Null for an instance made with the parameterless constructor.
        /// </summary>
        public string GetName()
        {
            return ShaderPath;
        }

        /// <summary>
        /// The backing fields are coded directly, so decoding skips the setters and leaves
        /// UpdateRequired false.
        /// </summary>
        public IEnumerable<FieldCoder> GetFieldCoders()
        {
            yield return new FieldCoder(0, "ShaderPath", (c, o) => c.Code(ref ((CustomShaderSource)o).m_shaderPath));
            yield return new FieldCoder(1, "ShaderSourceIncludeBaseDir", (c, o) => c.Code(ref ((CustomShaderSource)o).m_shaderSourceIncludeBaseDir));
        }

        #endregion
    }
}
