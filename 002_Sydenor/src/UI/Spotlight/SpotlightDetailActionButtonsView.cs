/*
 * Action bar for the spotlight detail screen with a single more-info hyperlink button. Initialize
 * adds a SpotlightDetailActionButtonsController component and wires the button to its
 * MoreInfoClicked. Populate passes the container's SpotlightDetailViewModel to the controller. A
 * click needs Populate to have run first, because the controller reads that data.
 */
using Sydenor.Backend.Translation;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Spotlight.Model;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage;
using Sydenor.UI.Common.Styles;
using UnityEngine;
using Logger = NLog.Logger;

#nullable enable

namespace Sydenor.UI.Spotlight
{
    public class SpotlightDetailActionButtonsView : ActionButtonsView<DetailPageButtonsContainer<SpotlightDetailViewModel>>
    {
        private SimpleButton moreInfoButton = null!;
        protected override float BottomMargin => 40;
        private SpotlightDetailActionButtonsController Controller { get; set; } = null!;

        protected override void Initialize()
        {
            base.Initialize();
            // The controller is created before AddButton so the button's action can point at its
            // method.
            Controller = this.AddComponent<SpotlightDetailActionButtonsController>();
            moreInfoButton = AddButton(
                nameof(moreInfoButton),
                ButtonStyles.Tertiary.LargeHyperlink,
                I18n.Get("SpotlightDetailMoreInfoButton"),
                Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-hyperlink"),
                Controller.MoreInfoClicked
            );
        }

        protected override void Populate()
        {
            base.Populate();
            Controller.Set(ContentContainer.Data);
        }
    }
}
