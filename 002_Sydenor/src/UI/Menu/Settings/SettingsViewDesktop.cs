/*
 * A desktop settings view that differs from the base only in its 225 by 44 grid cell size.
 */
using UnityEngine;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Consts;
using PeldaRia.Utils;
using PeldaRia.UI;

namespace Sydenor.UI.Menu.Settings
{
    public class SettingsViewDesktop : SettingsViewBase
    {
        protected override Vector2 GetGridCellSize()
        {
            return new Vector2(225, 44);
        }
    }
}
