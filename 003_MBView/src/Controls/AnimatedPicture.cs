/*
 * Extends Picture with a counter that each NextState call moves through 0 to the state count minus
 * one, wrapping back to 0, and passes to SetState as the state value.
 */
namespace MBView.Controls
{
    public class AnimatedPicture: Picture
    {

        private int _curState;

        public AnimatedPicture(ControlData data) : base(data)
        {
            _curState = 0;
            SetState(_curState);
        }

        public void NextState()
        {
            _curState = (_curState + 1) % _data.states.Length;
            SetState(_curState);
        }
    }
}
