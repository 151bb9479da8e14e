/*
 * A login screen variant whose UpdateNavigation override does nothing.
 */
using PeldaRia.UI;
using UnityEngine;
using Sydenor.UI.Common;

namespace Sydenor.UI.Login
{
    public class LoginScreenDesktopNoNavigation : LoginScreenBase
    {
        protected override void UpdateNavigation()
        {
        }
    }
}
