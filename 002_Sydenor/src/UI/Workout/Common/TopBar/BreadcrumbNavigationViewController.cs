/*
 * Drives the breadcrumb view from the scene's ScreensController. Awake finds the sibling view and
 * a ScreensController in the scene, and Start builds the crumbs from its screens and lays them out
 * at once. NavigateTo pops the screen stack back to the chosen screen.
 */
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using System.Linq;
using Sydenor.UI.Common.Screens;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Workout.Common.TopBar
{
    public class BreadcrumbNavigationViewController : BaseViewController
    {
        private ScreensController screensController;
        private BreadcrumbNavigationView view;

        protected override void Awake()
        {
            base.Awake();

            view = GetComponent<BreadcrumbNavigationView>();
            screensController = FindObjectOfType<ScreensController>();
        }

        protected override void Start()
        {
            base.Start();
            
            // The cast to BaseScreen throws if any screen is not one.
            view.CreateNavigation(screensController.Screens.Select(s => (BaseScreen)s));
            
            view.NeedsLayoutChildren = true;
            
            view.LayoutChildrenIfNeeded();
        }

        public void NavigateTo(UIScreen screen)
        {
            screensController.PopTo(screen);
        }
    }
}
