/*
 * Describes a texture format by its channel count and bits per channel, with value equality and a
 * set of named presets. RenderTargetProperties starts from the four-channel, 8-bit preset and
 * enables both depth and color buffers.
 */
namespace Jallador.Rendering
{
    public struct TextureFormatInfo
    {
        public readonly int Channels;
        public readonly int BitsPerChannel;

        public TextureFormatInfo(int channels, int bitsPerChannel)
        {
            this.Channels = channels;
            this.BitsPerChannel = bitsPerChannel;
        }

        public override bool Equals(object obj)
        {
            // Unboxes and defers to ==, so boxed comparisons agree with the operator.
            return (obj is TextureFormatInfo) && (this == (TextureFormatInfo)obj);
        }

        public override int GetHashCode()
        {
            // Puts the channel count in the low bits and the bits per channel from bit 16 upward;
            // for example, (4, 8) gives 4 | 524288 = 524292. Equal values always hash equally.
            return Channels | (BitsPerChannel << 16);
        }

        public static bool operator ==(TextureFormatInfo a, TextureFormatInfo b)
        {
            return (a.Channels == b.Channels) && (a.BitsPerChannel == b.BitsPerChannel);
        }

        public static bool operator !=(TextureFormatInfo a, TextureFormatInfo b)
        {
            // This is the exact negation of ==, field by field.
            return (a.Channels != b.Channels) || (a.BitsPerChannel != b.BitsPerChannel);
        }
    }

    public abstract class RenderTargetFormats
    {
        protected RenderTargetFormats() { }

        public static readonly TextureFormatInfo Default = new TextureFormatInfo(4, 8);
        public static readonly TextureFormatInfo Float16x4 = new TextureFormatInfo(4, 16);
        public static readonly TextureFormatInfo Float32x4 = new TextureFormatInfo(4, 32);
        public static readonly TextureFormatInfo Float16x1 = new TextureFormatInfo(1, 16);
        public static readonly TextureFormatInfo Float32x1 = new TextureFormatInfo(1, 32);
    }

    public class RenderTargetProperties
    {
        /// <summary>
        /// Each instance starts with its own settings, which can be changed without affecting the
        /// shared presets.
        /// </summary>
        public TextureFormatInfo Format = RenderTargetFormats.Default;
        public AntiAliasingMode AntiAliasingMode = AntiAliasingMode.None;

        public bool HasDepthBuffer = true;
        public bool HasColorBuffer = true;
    }
}
