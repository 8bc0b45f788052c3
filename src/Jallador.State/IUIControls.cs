/*
 * Provides a control's string id, plus named sub-controls and a Saved event.
 */
using System;

namespace Jallador.State
{
    public interface IUIControlIdProvider
    {
        string ControlId { get; }
    }

    public interface IUISubControlProvider
    {
        object GetControl(string name);

        bool SyncImmediately { get; }

        event EventHandler Saved;
    }
}
