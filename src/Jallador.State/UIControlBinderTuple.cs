/*
 * Pairs a UI control with its binder. Invalid has a null Control and a null Binder.
 */
namespace Jallador.State
{
    public struct UIControlBinderTuple
    {
        public object Control;
        public IBinder Binder;

        public static UIControlBinderTuple Invalid = new UIControlBinderTuple { Control = null };
    }
}
