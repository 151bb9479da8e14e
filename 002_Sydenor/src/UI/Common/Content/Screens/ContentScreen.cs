/*
 * Lays out a screen as a filler strip as wide as the left safe-area offset, a 136-wide content
 * menu after it, and an optional content view filling the rest. Container loading, error display,
 * population and refresh are passed to that content view when it implements IContentView.
 * Subclasses build the menu in ContentMenuSetup, either once in Initialize or again on every
 * address change, and install their view through SetContentView. Navigation is rebuilt on enable
 * and on the next Update after NeedsNavigationUpdate is set.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.Exceptions;
using Sydenor.UI.Common.Content.Layouts;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.ContentMenu;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Content.Screens
{
    public abstract class ContentScreen : AddressableScreen, INavigableScreen
    {
        protected ContentMenuView ContentMenuView { get; private set; }
        protected UIRect ContentView { get; private set; }
        /// <summary>
        /// When true, the menu is not built in Initialize but is cleared and rebuilt on each
        /// address change, so its buttons can depend on Address.
        /// </summary>
        protected virtual bool UpdateMenuOnAddressChange => false;

        /// <summary>
        /// Starts true so the first Update builds navigation; it is set again after a menu rebuild
        /// or by a content view callback.
        /// </summary>
        protected bool NeedsNavigationUpdate = true;

        private UIView safeOffset;
        protected UINavigation navigation;

        protected override void Initialize()
        {
            base.Initialize();
            navigation = AddComponent<UINavigation>();

            CreateBackgroundImage();

            ContentMenuView = UIRect.Create<ContentMenuView>(transform, "ContentMenuView");
            safeOffset = UIRect.Create<UIView>(transform, "safeOffset");
            // The strip takes the menu's colour so the safe-area gap looks like part of the menu.
            safeOffset.BackgroundColor = ContentMenuView.BackgroundColor;
            if(!UpdateMenuOnAddressChange)
                ContentMenuSetup(ContentMenuView);
        }

        protected abstract void ContentMenuSetup(ContentMenuView menu);

        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateNavigation();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // Example: with Width 1280, Height 720 and SafeAreaLeftOffset 40, the strip spans x 0
            // to 40, the menu 40 to 176, and the content view 176 to 1280 with width 1104.
            ContentMenuView.Height = safeOffset.Height = Height;
            ContentMenuView.Width = 136;

            safeOffset.Width = SafeAreaLeftOffset;

            ContentMenuView.Left = safeOffset.Right;

            // Until SetContentView has run, only the strip and the menu are placed.
            if (ContentView == null)
                return;

            ContentView.Top = 0;
            ContentView.Left = ContentMenuView.Right;
            ContentView.Height = Height;
            ContentView.Width = Width - ContentMenuView.Right;
        }

        protected override bool ShouldLoadContainers()
        {
            // A null content view, or one that is not an IContentView, always causes the
            // containers to load.
            return !(ContentView is IContentView contentView && contentView.ContainersLoaded());
        }

        protected override void ShowErrorView(bool show)
        {
            if(ContentView is IContentView contentView)
                contentView.ShowErrorView(show);
        }

        protected override void Populate(IContentContainer container)
        {
            try
            {
                if(ContentView is IContentView contentView)
                    contentView.Set(container);

                // Layout is requested only if Set completes; a ContentProviderException from Set
                // shows the error view instead.
                NeedsLayoutChildren = true;
            }
            catch (ContentProviderException)
            {
                ShowErrorView(true);
            }
        }

        protected override void Refresh(IContentContainer container)
        {
            // Only a composite container with IsFaulted false is passed on; any other container,
            // null included, is ignored.
            if (!(container is ICompositeContentContainer { IsFaulted: false }))
                return;
            if (ContentView is IContentView contentView)
                contentView.Refresh(container);
        }

        protected void SetContentView(UIRect view)
        {
            ContentView = view;
            if (ContentView is IContentView contentView)
            {
                // This lets the content view's retry action reload the containers.
                contentView.RetryLoadCallback += ReloadContainers;
            }

            NeedsLayoutChildren = true;
        }

        protected override void OnAddressChanged()
        {
            base.OnAddressChanged();
            if (UpdateMenuOnAddressChange)
            {
                ContentMenuView.ClearButtons();
                ContentMenuSetup(ContentMenuView);
                ContentMenuView.NeedsLayoutChildren = true;
                NeedsNavigationUpdate = true;
            }

            // This runs after any rebuild, so the highlighted button is taken from the current set
            // of buttons.
            ContentMenuView.SelectButton(Address);
        }

        protected override void Update()
        {
            base.Update();

            if (NeedsNavigationUpdate)
            {
                // The flag is cleared before the rebuild, so a request made during the rebuild
                // triggers another pass on the next frame.
                NeedsNavigationUpdate = false;
                UpdateNavigation();
            }
        }

        public virtual void UpdateNavigation()
        {
            if (navigation == null || !navigation.enabled)
                return;

            // The graph is rebuilt from scratch, so no nodes remain from an earlier menu or
            // content view.
            navigation.Clear();

            var legacyManager = this.ContentView as INavigableLegacy;
            var (borderNode, contentMenuNodes) = ContentMenuView.GetBorderNodes(navigation);
            var rightNodesNavigation = legacyManager?.GetBorderNodes(navigation);
            // If the content view does not implement INavigableLegacy, all three right-side node
            // sets are null and the menu is linked to nothing on its right.
            var rightNodesLeft = rightNodesNavigation.HasValue ? rightNodesNavigation.Value.left : null;
            var rightNodesRight = rightNodesNavigation.HasValue ? rightNodesNavigation.Value.right : null;
            var contentViewNodes = rightNodesNavigation.HasValue ? rightNodesNavigation.Value.up : null;

            navigation.Default = borderNode;
            ContentMenuView.Navigation(navigation, rightNodesLeft, rightNodesRight, contentViewNodes);

            if (legacyManager != null)
            {
                // The legacy view receives the menu's border node, the menu's first node if it has
                // one, and the menu's RectTransform, and uses them to link back to the menu.
                legacyManager.Navigation(navigation, borderNode,
                    contentMenuNodes.Count > 0 ? contentMenuNodes[0] : null,
                    ContentMenuView != null ? ContentMenuView.RectTransform : null);
            }

            navigation.UpdateTopology();
        }
    }
}
