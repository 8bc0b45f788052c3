/*
 * Describes a renderer through an identifier string plus its capabilities and preferences: buffer
 * length, int and float types, texture memory, texture convertible, instancing, depth textures and
 * anisotropy. Every field is readonly and set once through the constructor. The nested Property
 * class holds two identifier strings for known renderers.
 */
using System;

namespace Jallador.Rendering
{
    public class RendererInfo
    {
        public readonly string RendererIdentifier;

        public readonly int PreferredBufferLength;

        public readonly Type PreferredIntType;

        public readonly Type PreferredFloatType;

        public readonly long TextureMemory;

        public readonly string PreferredTextureConvertible;

        public readonly bool HardwareInstancingSupport;

        public readonly bool DepthTextureSupport;

        public readonly int MaxAnisotropy;

        public readonly bool MagAnisotropy;

        /// <summary>
        /// No argument is checked; null strings or types are stored as given.
        /// </summary>
        public RendererInfo(string rendererIdentifier, int preferredBufferLength, Type preferredIntType, Type preferredFloatType,
            long textureMemory, string preferredTextureConvertible, bool hardwareInstancingSupport, bool depthTextureSupport, int maxAnisotropy, 
            bool magAnisotropy)
        {
            RendererIdentifier = rendererIdentifier;
            PreferredBufferLength = preferredBufferLength;
            PreferredIntType = preferredIntType;
            PreferredFloatType = preferredFloatType;
            TextureMemory = textureMemory;
            PreferredTextureConvertible = preferredTextureConvertible;
            DepthTextureSupport = depthTextureSupport;
            HardwareInstancingSupport = hardwareInstancingSupport;
            MaxAnisotropy = maxAnisotropy;
            MagAnisotropy = magAnisotropy;
        }

        /// <summary>
        /// These are const, so their values are compiled into every assembly that uses them.
        /// </summary>
        public static class Property
        {
            public const string SlimDx9Renderer = "SlimDx9Renderer";
            public const string SlimDx10Renderer = "SlimDx10Renderer";
        }
    }
}
