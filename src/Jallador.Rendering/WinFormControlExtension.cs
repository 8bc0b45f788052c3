/*
 * Extension methods that wrap a WinForms control in a WinFormEventConverter and subscribe that
 * converter to Runtime.Kernel.EQ, returning what Subscribe returns. The four overloads differ only
 * in the sender id and the behaviour flags. When the id is omitted, it comes from the control's
 * GetHashGuidDeprecated; when the flags are omitted, BehaviorFlags.Default is used.
 */
using System;
using System.Runtime.InteropServices;
using Jallador.Runtime;


namespace Jallador.Rendering
{
    using System.Windows.Forms;
    public static class ControlExtensions
    {
        public static IDisposable AttachToKernelEQ(this Control control)
        {
            return new WinFormEventConverter(
                control, 
                control.GetHashGuidDeprecated(), 
                WinFormEventConverter.BehaviorFlags.Default
                ).Subscribe(Runtime.Kernel.EQ);
        }

        /// <summary>
        /// The caller's senderId is passed to the converter in place of the control-derived id.
        /// </summary>
        public static IDisposable AttachToKernelEQ(this Control control, Guid senderId)
        {
            return new WinFormEventConverter(
                control, 
                senderId, 
                WinFormEventConverter.BehaviorFlags.Default
                ).Subscribe(Runtime.Kernel.EQ);
        }

        /// <summary>
        /// Custom flags combined with the control-derived id.
        /// </summary>
        public static IDisposable AttachToKernelEQ(this Control control, WinFormEventConverter.BehaviorFlags flags)
        {
            return new WinFormEventConverter(control, control.GetHashGuidDeprecated(), flags).Subscribe(Runtime.Kernel.EQ);
        }

        public static IDisposable AttachToKernelEQ(this Control control, Guid senderId, WinFormEventConverter.BehaviorFlags flags)
        {
            return new WinFormEventConverter(control, senderId, flags).Subscribe(Runtime.Kernel.EQ);
        }
    }
}
