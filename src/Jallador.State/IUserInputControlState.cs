/*
 * Defines mouse button values and a pairing of a state with its name.
 */
namespace Jallador.State
{
    public enum MouseButton
    {
        Undefined,
        Left,
        Right,
        Middle
    }

    public struct SubStateInfo
    {
        public IState State;
        public string Name;
    }
}
