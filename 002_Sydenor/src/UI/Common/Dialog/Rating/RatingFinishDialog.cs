/*
 * Shows the thank-you dialog that ends the feedback path: a heart icon above the title and
 * message, and one Done button. Done hides the dialog by dispatching a HideDialogCommand for
 * itself. The analytics service is resolved in Awake, the controls are built in Initialize, and a
 * view event named rating-finished-dialog is sent in Start.
 */
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Dialog.Command;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Sys.RemoteAnalytics;
using PeldaRia;
using PeldaRia.Analytics;
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;
using UnityEngine;

namespace Sydenor.UI.Common.Dialog.Rating
{
    public class RatingFinishDialog : Design3Dialog, IAddressableAnalyticView
    {
        const string HeartIconPath = "Images/Rating/heart_icon";

        UIRawImage successIcon = null!;

        Buttons.SimpleButton closeButton = null!;

        IUiAnalyticsManager uiAnalyticsManager = null!;
        
        const string AnalyticsViewName = "rating-finished-dialog";
        const string DoneButtonName = "done";

        protected override void Awake()
        {
            base.Awake();
            uiAnalyticsManager = Caliburn.Micro.IoC.Get<IUiAnalyticsManager>();
        }

        protected override void Start()
        {
            base.Start();
            uiAnalyticsManager.SendView(this);
        }

        protected override void Initialize()
        {
            base.Initialize();

            successIcon = UIRect.Create<UIRawImage>(transform, "successIcon");
            // The texture is loaded from a Resources path, and its displayed size is fixed at 225
            // by 225 whatever the image's own size.
            successIcon.Texture = Resources.Load<Texture2D>(HeartIconPath);
            successIcon.Size = new Vector2(225f, 225f);

            SetTitle(I18n.Get("RatingThankYou"));
            SetMessage(I18n.Get("RatingThankYouDescription"));
            messageLabel.HorizontalAlignment = TMPro.HorizontalAlignmentOptions.Center;

            // The label is upper-cased after translation; the button is added with the cancel
            // style and then restyled as a tertiary extra-large button.
            closeButton = AddButton(
                I18n.Get("RatingClose").ToUpper(),
                action: () =>
                {
                    UIController.Instance.AppCommandDispatcher.Dispatch(new HideDialogCommand(this));
                },
                style: DialogActionStyle.Cancel,
                id: DoneButtonName);
            ButtonFactory.Design3.Style(closeButton, ButtonStyles.Tertiary.XLarge);
        }

        public override void SetPreferredSize()
        {
            base.SetPreferredSize();
            // Only the icon and one spacing are added to the base height.
            Height += successIcon.Height + VerticalSpacing;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // Stacks the content from the top, overriding the base positions. The icon is 40 units
            // from the top, the title 40 below the icon and the message 20 below the title. The
            // icon and message are centred on the title.
            successIcon.Top = 40f;
            successIcon.CenterX = titleLabel.CenterX;

            titleLabel.Top = successIcon.Bottom + 40f;

            messageLabel.Top = titleLabel.Bottom + 20f;
            messageLabel.CenterX = titleLabel.CenterX;
        }

        public IAddressableViewAnalyticsData AnalyticPath =>
            new ViewAddressableViewAnalyticsData(AnalyticsViewName);

        public override void UpdateNavigation(UINavigation navigation)
        {
            base.UpdateNavigation(navigation);
            // The Done button is the only node and the default focus.
            var closeNavigationButton = navigation.Add(closeButton.ButtonComponent);
            navigation.Default = closeNavigationButton;
            navigation.UpdateTopology();
        }
    }
}
