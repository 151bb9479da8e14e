/*
 * Message object that pairs a screen with whether it was pushed when the top screen changed.
 */
using UnityEngine;

namespace Sydenor.UI.Common.ScreenSystem
{
    public class TopScreenChanged
    {
        public IScreen Screen;
        public bool Pushed;

        public TopScreenChanged(IScreen screen, bool pushed)
        {
            Screen = screen;
            Pushed = pushed;
        }
    }
}
