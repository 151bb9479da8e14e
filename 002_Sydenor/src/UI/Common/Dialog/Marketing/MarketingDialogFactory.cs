/*
 * Picks the mobile marketing dialog on mobile platforms and the desktop one everywhere else.
 */
using PeldaRia.UI;
using PeldaRia.UI.Util;
using UnityEngine;

namespace Sydenor.UI.Common.Dialog.Marketing
{
    public static class MarketingDialogFactory
    {
        public static MarketingDialogBase Create()
        {
            return Platform.IsMobile
                ? UIRect.Create<MarketingDialogMobile>()
                : UIRect.Create<MarketingDialogDesktop>();
        }
    }
}
