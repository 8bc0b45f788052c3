using System;
using Jallador.Rendering;
using Jallador.Rendering.StandIn;

namespace Jallador.App
{
    /// <summary>
    /// The Jallador viewer: one window on the stand-in renderer, navigated with mouse and keys
    /// (H prints the keys).
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            var app = new SimpleRenderApplication(new StandInRenderer(new RendererInitProperties()), true);
            app.AttachWinFormEvents();
            app.Run();
        }
    }
}
