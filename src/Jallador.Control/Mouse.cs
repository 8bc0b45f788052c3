using Jallador.Math;

namespace Jallador.Control
{
    /// <summary>
    /// Mouse state: position, wheel and buttons; the deltas accumulate until
    /// <see cref="ResetAccumulatedState"/>.
    /// </summary>
    public class Mouse : IState
    {
        public V2d Position;
        public V2d dPosition;
        public double Wheel;
        public double dWheel;
        public bool LeftButton;
        public bool MiddleButton;
        public bool RightButton;

        #region IState Members

        public void ResetAccumulatedState()
        {
            dPosition = new V2d(0, 0);
            dWheel = 0;
        }

        public object Obj
        {
            get;
            set;
        }

        #endregion
    }
}
