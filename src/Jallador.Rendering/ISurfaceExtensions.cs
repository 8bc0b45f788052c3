/*
 * Binds a surface, then for each pass in a range begins the pass, runs the caller's drawing code
 * and ends the pass, and finally unbinds.
 */
using System;
using Jallador.Math;

namespace Jallador.Rendering
{
    public static class ISurfaceExtensions
    {
        public static void DrawShadedPrimitives(this ISurface surface,
                                                  Range1i passRange,
                                                  Action drawingCode,
                                                  RenderTargetsMap renderTargets)
        {
            surface.Bind();

            // The range is inclusive; Min > Max runs no pass but still binds and unbinds. An
            // exception from drawingCode propagates without EndPass or Unbind being called.
            for (int pass = passRange.Min; pass <= passRange.Max; pass++)
            {
                surface.BeginPass(pass, renderTargets);
                drawingCode();
                surface.EndPass();
            }

            surface.Unbind();
        }
    }
}
