// Stand-in for MR.Gestures.Button: a Xamarin.Forms button whose press and release are raised as Down and Up.
using System;

namespace MR.Gestures
{
    public class Button : Xamarin.Forms.Button
    {
        bool _raisingUp;

        public Button()
        {
            Pressed += (s, e) => Down?.Invoke(this, new DownUpEventArgs());
            Released += OnReleased;
        }

        public event EventHandler<DownUpEventArgs> Down;

        public event EventHandler<DownUpEventArgs> Up;

        void OnReleased(object sender, EventArgs e)
        {
            // An Up handler may send the release to the button again; that is not a second touch.
            if (_raisingUp)
                return;
            _raisingUp = true;
            try
            {
                Up?.Invoke(this, new DownUpEventArgs());
            }
            finally
            {
                _raisingUp = false;
            }
        }
    }
}
