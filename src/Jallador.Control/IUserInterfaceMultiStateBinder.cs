/*
 * Binder over several named states plus a string ListSelection, set up from a form and getter or
 * from a control, and extendable through AddStates.
 */
using System.Collections.Generic;

namespace Jallador.Control
{
    public interface IUserInterfaceMultiStateBinder : IUserInterfaceStateBinder
    {
        void Init(Dictionary<string, IState> states, ListSelection<string> listSelection, object form, string controlGetter);
        void Init(Dictionary<string, IState> states, ListSelection<string> listSelection, object control);
        void AddStates(Dictionary<string, IState> states);
    }
}
