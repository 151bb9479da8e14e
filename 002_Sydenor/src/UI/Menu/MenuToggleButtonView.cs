/*
 * A menu button whose on/off state shows only through its background color: blue when on, white
 * when off.
 */
using Sydenor.UI.Common.Consts;
using UnityEngine;

namespace Sydenor.UI.Menu
{
    public class MenuToggleButtonView : MenuButtonView
    {
        private bool isOn;

        public bool IsOn
        {
            get => isOn;
            set
            {
                isOn = value;
                Button.BackgroundColor = isOn ? Colors.Blue : Colors.White;
            }
        }
    }
}
