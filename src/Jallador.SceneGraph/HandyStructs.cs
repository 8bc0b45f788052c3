/*
 * Declares bit-flag enums for traversal passes and result kinds, string names for two passes, and
 * two structs of public option fields: one with culling, output, pass, priority and streaming
 * settings, one with three booleans for dispose-and-remove. None of them holds any logic.
 */
#region Using Directives

using System;

using Jallador;
using Jallador.Runtime;
using Jallador.Base;
using Rn = Jallador.Rendering;

#endregion

namespace Jallador.SceneGraph
{
    #region Constants

    [Flags]
    public enum Pass
    {
        None            = 0x00000000,
        Solid           = 0x00000001,
        Transparent     = 0x00000002,
        AveVegetation   = 0x00000004,
        Shadow          = 0x00000008,
        /// <summary>
        /// All sets the low 30 bits, so it contains every named pass bit and tests true against
        /// each of them.
        /// </summary>
        All             = 0x3FFFFFFF
    }

    public static class PassId
    {
        public const string Solid = "Solid";
        public const string Transparent = "Transparent";
    }

    [Flags]
    public enum ResultFlags
    {
        None        = 0x0000,
        Static      = 0x0001,
        Dynamic     = 0x0002,
        Opaque      = 0x0004,
        Transparent = 0x0008
    }

    #endregion

    #region Common Rules

    public struct TraversalParameters
    {
        public bool CullingEnabled;
        public bool OutputEnabled;
        public Pass Pass;
        public Priority Priority;
        public bool StartStreaming;
        public bool WaitForStreaming;
    }

    #endregion

    public struct DisposeAndRemoveParameters
    {
        public bool UseRefCounts;
        public bool UsePaths;
        public bool DisposeSubSceneGraphs;
    }
}
