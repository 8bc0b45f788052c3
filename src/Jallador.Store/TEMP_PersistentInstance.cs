// TEMPORARY: replaced by 008's PersistentInstance when the store branch merges.
using System;
using Jallador.SceneGraph;

namespace Jallador.Store
{
    public abstract class PersistentInstance : Instance
    {
        private Action<PersistentInstance> m_saveAction;

        public Action<PersistentInstance> SaveAction
        {
            get { return m_saveAction; }
            set { m_saveAction = value; }
        }
    }
}
