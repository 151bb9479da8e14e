/*
 * A mobile settings view that differs from the base only in its wider 350 by 44 grid cell size.
 */
using UnityEngine;
using PeldaRia.Utils;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Consts;
using PeldaRia.UI;

namespace Sydenor.UI.Menu.Settings
{
    public class SettingsViewMobile : SettingsViewBase
    {
        protected override Vector2 GetGridCellSize()
        {
            return new Vector2(350, 44);
        }
    }
}
