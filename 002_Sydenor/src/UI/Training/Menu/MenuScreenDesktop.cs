/*
 * Desktop variant of the training menu that keeps the base MenuScreen buttons and navigation
 * unchanged.
 */
using PeldaRia.UI;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Menu;
using UnityEngine;
using UnityEngine.UI;
using Sydenor.UI.Common.Navigation;

namespace Sydenor.UI.Training.Menu
{
    public class MenuScreenDesktop : MenuScreen
    {
	}
}
