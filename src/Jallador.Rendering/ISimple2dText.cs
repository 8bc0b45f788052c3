/*
 * Describes a 2D text object whose font, layout, wrapping, color and target rectangle are set
 * first; Render then draws the text through a renderer into a render target and returns a V2d.
 * TextLayout holds the enums that SetFormat and SetBehavior take, and IShaderSourceProvider maps a
 * name to shader source.
 */
using System.Drawing;
using Jallador.Math;
using System;

namespace Jallador.Rendering
{
    public interface ISimple2dText : IDisposable
    {
        TextAttribute TextAttribute { get; set; }
        void SetFormat(TextLayout.Vertical vFormat, TextLayout.Horizontal hFormat);
        void SetBehavior(TextLayout.Behavior behavior);
        void SetFontParameters(string fontName, float fontSize, System.Drawing.FontStyle style);
        string Text { get; set; }
        V2d Render(IRenderer renderer, IRenderTarget renderTarget);
        Rectangle Location { get; set; }
        C4b Color { get; set; }
    }

    public static class TextLayout
    {
        public enum Vertical
        {
            Top, Bottom, Center
        }

        public enum Horizontal
        {
            Left, Center, Right
        }

        public enum Behavior
        {
            WordBreak, SingleLine
        }
    }

    public interface IShaderSourceProvider
    {
        string SourceFromName(string name);
    }
}
