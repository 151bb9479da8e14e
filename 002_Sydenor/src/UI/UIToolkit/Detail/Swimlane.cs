/*
 * Fills a lazily populated tile list from a SwimLaneContainer and manages its title, description
 * and error view. The root-only constructor finds the elements, hides the optional parts and
 * registers Set as the handler for SwimLaneContainer loads. The other constructor chains to it and
 * then calls InitContainer, so every field is assigned before data arrives. SetLoadingError shows
 * the error view, whose button calls Reload.
 */
using System.Linq;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Tiles;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine;
using UnityEngine.UIElements;
using Button = UnityEngine.UIElements.Button;

namespace Sydenor.UI.UIToolkit.Detail
{
    public class Swimlane : DetailContainerScript
    {
        readonly Label title;
        readonly Label description;

        readonly LazyTileList tileList;

        readonly VisualElement errorView;

        public Swimlane(VisualElement root, SwimLaneContainer container)
            : this(root)
        {
            // This runs after the chained constructor, so the queried elements and the loaded
            // handler already exist when the container is initialised.
            InitContainer(container);
        }

        public Swimlane(VisualElement root)
            : base(root)
        {
            RegisterContainerLoaded<SwimLaneContainer>(Set);

            var scroll = root.Q<ScrollView>();
            
            errorView = root.AssertQ("ErrorView");
            errorView.SetDisplay(false);
            errorView.AssertQ<Button>().Clicked(Reload);
            
            title = root.AssertQ<Label>("Title");
            description = root.Q<Label>("Description");
            tileList = root.AssertQ<LazyTileList>();
            tileList.RelativeRoot = root;
            tileList.ScrollViewToObserve = scroll;
            tileList.ClearData();

            title.SetDisplay(false);
            description.SetDisplay(false);

            // Once the lane is attached to a panel, the list is measured against the parent
            // screen's root, or against this root if there is no parent screen.
            root.RegisterCallback<AttachToPanelEvent>((_) => { tileList.RelativeRoot = ParentScreen?.RootVisualElement ?? root; });
        }

        public void Set(SwimLaneContainer container)
        {
            errorView.SetDisplay(false);
            // The whole lane is hidden when the container has no children, but the list data below
            // is still replaced.
            SetDisplay(container.Containers.Count > 0);

            tileList.ClearData();
            tileList.TileSize = container.PresentationStyle.FromSwimlaneType();

            title.SetTextOrHide(container.MetaData?.Title?.ToUpper());
            description.SetTextOrHide(container.MetaData?.Description);

            var viewModels = container.Containers
                .Cast<ITileContainer>()
                .ToList()
                .Select(x => x.ViewModel)
                .ToList();
            
            tileList.SetData(viewModels);
        }

        protected override void SetLoadingError()
        {
            errorView.SetDisplay(true);
        }
    }
}
