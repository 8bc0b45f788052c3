/*
 * Binder for globally registered state. It only holds the state it was given and pushes nothing
 * out, and it is registered with the global set under the key "Dummy".
 */
using Jallador.Runtime;

namespace Jallador.Control.Binders
{
    public class GlobalDummyBinder : IStateBinder
    {
        private IState m_state;
        public GlobalDummyBinder(IState state)
        {
            m_state = state;
        }

        [Execute]
        public static void Register()
        {
            StateSet.GlobalSet.RegisterGlobalBinder("Dummy", typeof(GlobalDummyBinder));
        }

        public IState State
        {
            get { return m_state; }
        }

        public void TransferStateOut()
        { }
    }
}
