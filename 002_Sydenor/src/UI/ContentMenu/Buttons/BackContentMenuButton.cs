/*
 * Content menu button whose resting icon takes the default text color.
 */
using Sydenor.UI.Common.Consts;
using UnityEngine;

namespace Sydenor.UI.ContentMenu.Buttons
{
    public class BackContentMenuButton : ContentMenuButton
    {
        protected override Color DefaultIconColor => Colors.Design3.Text.Default;
    }
}
