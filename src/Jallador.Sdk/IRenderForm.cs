using System;

namespace Jallador.Sdk
{
    /// <summary>
    /// The main window that <see cref="Jallador.Runtime.Kernel.Run(IRenderForm)"/> renders into;
    /// implementers derive from System.Windows.Forms.Form.
    /// </summary>
    public interface IRenderForm
    {
        event EventHandler RenderingRequired;
        void PreRender();
        void PostRender();
    }
}
