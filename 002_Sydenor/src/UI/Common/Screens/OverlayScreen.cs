/*
 * Full-screen overlay screens. OverlayScreen adds a tinted Image behind its content, and
 * BackgroundColor reads and writes that Image. OverlayScreenWithNavigation adds a transparent
 * full-size button that closes the screen when clicked. It also rebuilds its UINavigation on the
 * next Update whenever NeedsUpdateNavigation is set, letting subclasses fill it through
 * InnerNavigation.
 */
using System;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Navigation;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Screens
{
    public class OverlayScreen : BaseScreen
    {
        protected override void Initialize()
        {
            base.Initialize();

            Style = ScreenStyle.Overlay;
            // BackgroundColor looks up this Image, so it can be used only after Initialize has
            // run.
            var imageBackground = this.AddComponent<Image>();
            imageBackground.color = Colors.Black90;
        }

        public Color BackgroundColor
        {
            get => GetComponent<Image>().color;
            set => GetComponent<Image>().color = value;
        }
    }
    
    public abstract class OverlayScreenWithNavigation : OverlayScreen, INavigableScreen
    {
        /// <summary>
        /// Starts as true so that navigation is built on the first Update. Subclasses set it again
        /// when their navigable elements change.
        /// </summary>
        protected bool NeedsUpdateNavigation = true;
        private UINavigation navigation;
        private SimpleButton closeButton;

        /// <summary>
        /// CloseOnClick reads closeButton, which exists only after Initialize.
        /// </summary>
        protected bool CloseOnClick
        {
            get => closeButton.Active;
            set => closeButton.Active = value;
        }

        protected override void Awake()
        {
            base.Awake();

            navigation = this.AddComponent<UINavigation>();
        }

        protected override void Initialize()
        {
            //images, ui components
            base.Initialize();

            CreateCloseButton();
        }

        protected abstract void InnerNavigation(UINavigation navigation);

        protected override void Update()
        {
            base.Update();

            //update navigation on the screen (like UI components being disappeared or added)
            if (NeedsUpdateNavigation)
            {
                NeedsUpdateNavigation = false;
                UpdateNavigation();
            }
        }

        public void UpdateNavigation()
        {
            // dirty fix, check after Close button is pressed, probably some dependency on what is updating first
            if (navigation == null || !navigation.enabled) return;
            // The navigation is rebuilt from scratch: it is cleared, the subclass adds its
            // entries, and then the topology is recomputed.
            navigation.Clear();
            InnerNavigation(navigation);
            navigation.UpdateTopology();
        }

        private void CreateCloseButton()
        {
            // The button is transparent and resized in LayoutChildren to cover the whole screen,
            // so a click on any uncovered area calls Close.
            closeButton = UIRect.Create<SimpleButton>(transform, "closeButton");
            closeButton.BackgroundColor = Colors.Clear;
            closeButton.Action = Close;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            closeButton.Size = Size;
        }
    }
}
