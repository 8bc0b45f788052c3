/*
 * Keeps every registered binder in one list, plus one list for each optional capability, so that
 * bulk transfer and connect calls reach only the binders that support them. Add and Remove
 * type-test a binder against each interface and mirror it into every matching list. The bulk
 * methods then walk those lists in the order the binders were added.
 */
using System.Collections.Generic;

namespace Jallador.State
{
    /// <summary>
    /// Central class that holds all instantiated BaseBinders
    /// </summary>
    public class BinderManager
    {
        private List<IBinder> m_binders = new List<IBinder>();
        private List<IBinderWithTransferStateIn> m_bindersTransferIn = new List<IBinderWithTransferStateIn>();
        private List<IBinderWithTransferStateOut> m_bindersTransferOut = new List<IBinderWithTransferStateOut>();
        private List<IBinderWithConnect> m_bindersConnect = new List<IBinderWithConnect>();

        #region Manage Binders

        /// <summary>
        /// Unlike Remove, this has no null check. A binder added twice sits twice in each list and
        /// is transferred twice, while one Remove call drops only the first copy from each list.
        /// </summary>
        public void Add(IBinder binder)
        {
            m_binders.Add(binder);

            if (binder is IBinderWithTransferStateIn)
                m_bindersTransferIn.Add((IBinderWithTransferStateIn)binder);

            if (binder is IBinderWithTransferStateOut)
                m_bindersTransferOut.Add((IBinderWithTransferStateOut)binder);

            if (binder is IBinderWithConnect)
                m_bindersConnect.Add((IBinderWithConnect)binder);
        }

        public void Remove(IBinder binder)
        {
            if (binder == null)
                return;

            m_binders.Remove(binder);

            if (binder is IBinderWithTransferStateIn)
                m_bindersTransferIn.Remove((IBinderWithTransferStateIn)binder);

            if (binder is IBinderWithTransferStateOut)
                m_bindersTransferOut.Remove((IBinderWithTransferStateOut)binder);

            if (binder is IBinderWithConnect)
                m_bindersConnect.Remove((IBinderWithConnect)binder);
        }

        #endregion

        #region Transfer Values

        public void TransferStateInForAllBinders()
        {
            m_bindersTransferIn.ForEach((IBinderWithTransferStateIn b) => b.TransferStateIn());
        }

        public void TransferStateOutForAllBinders()
        {
            m_bindersTransferOut.ForEach((IBinderWithTransferStateOut b) => b.TransferStateOut());
        }

        #endregion

        #region Manage Connections

        public void DisconnectAll()
        {
            m_bindersConnect.ForEach(b => b.Disconnect());
        }

        public void ConnectAll()
        {
            m_bindersConnect.ForEach(b => b.Connect());
        }

        #endregion

        /// <summary>
        /// Returns the live list, so later Add and Remove calls show through to a caller that holds
        /// it.
        /// </summary>
        public IEnumerable<IBinder> Items
        {
            get { return m_binders; }
        }
    }
}
