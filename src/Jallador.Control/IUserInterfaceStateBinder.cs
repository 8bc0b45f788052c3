/*
 * Binder set up with one state and either a form and getter name or a control.
 */
namespace Jallador.Control
{
    public interface IUserInterfaceStateBinder : IStateBinder
    {
        void Init(IState state, object form, string controlGetter);
        void Init(IState state, object control);
    }
}
