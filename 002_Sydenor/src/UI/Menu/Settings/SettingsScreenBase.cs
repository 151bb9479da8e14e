/*
 * Shared setup for the settings screen. It adds a SettingsScreenController, builds the background,
 * a localized title and a vertical-only rounded scroll view, and asks subclasses for the concrete
 * title and settings views. The settings view's controller is linked to the screen controller, and
 * the Hide methods and SetWorkoutSpecificSettings forward to the settings view. LayoutInNextFrame
 * is the coroutine that subclasses start to size the scroll content from the settings view.
 */
using Sydenor.Backend.Translation;
using System.Collections;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Screens;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Menu.Settings
{
    public abstract class SettingsScreenBase : BaseScreen
    {
        protected UIScrollView settingsScrollView;

        protected TitleViewBase titleView;
        protected SettingsViewBase settingsView;

        protected abstract TitleViewBase CreateTitleView();

        protected abstract SettingsViewBase CreateSettingsView();

        public SettingsScreenController Controller { get; private set; }

        public override bool AllowLegacyScaling => true;

        protected override void Awake()
        {
            base.Awake();

            Controller = AddComponent<SettingsScreenController>();
        }

        public static SettingsScreenBase CreateScreen()
        {
            return CreateScreen<SettingsScreenBase, SettingsScreenDesktop, SettingsScreenMobile,
                SettingsScreenDesktop>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            CreateBackgroundImage();
            CloseOnEscape = true;

            titleView = CreateTitleView();
            titleView.SetTitle(I18n.Other.Get("menuInRideSettings"));
            titleView.CloseButtonAction = Close;

            settingsScrollView = ScrollViewFactory.Create(transform);
            settingsScrollView.name = "settingsScrollView";

            settingsScrollView.SetCornerRadius(16);
            settingsScrollView.MaskChildren = true;
            settingsScrollView.BackgroundColor = Colors.White15;

            // This must come after the scroll view exists, because the desktop subclass parents
            // the settings view under settingsScrollView.Content.
            settingsView = CreateSettingsView();
            settingsView.Controller.ScreenController = Controller;

            settingsScrollView.Horizontal = false;

            // With horizontal scrolling off, the horizontal scrollbar object is destroyed
            // outright.
            Destroy(settingsScrollView.HorizontalScrollBar.gameObject);
        }

        public virtual void HideRealityLevelSettings()
        {
            settingsView.HideRealityLevelSettings();
        }

        public virtual void HideGhostRidersSettings()
        {
            settingsView.HideGhostRidersSettings();
        }

        public void SetWorkoutSpecificSettings()
        {
            // Workout is set before the view changes, so any layout or navigation that reads
            // Controller.Workout sees workout mode.
            Controller.Workout = true;
            settingsView.SetWorkoutSpecificSettings();
        }

        public virtual void HideLanguage()
        {
            settingsView.HideLanguage();
        }

        public virtual void HideWorkoutInstructionSettings()
        {
            settingsView.HideWorkoutInstructionsSettings();
        }

        public void HideAutoPauseSettings()
        {
            settingsView.HideAutoPauseSettings();
        }

        public void HideMenuScaleSettings()
        {
            settingsView.HideMenuScaleSettings();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            titleView.Width = Width;
            titleView.Layout();
        }

        protected IEnumerator LayoutInNextFrame()
        {
            //This is needed to make sure the scroll view layout happens after the toggle layouts
            yield return new WaitForEndOfFrame();

            settingsView.Layout();

            // The content height equals the settings view height so the scroll range covers every
            // setting; the scrollbar matches the visible viewport height.
            settingsScrollView.Content.Height = settingsView.Height;
            settingsScrollView.VerticalScrollBar.Height = settingsScrollView.Height;
        }
    }
}
