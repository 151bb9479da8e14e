/*
 * Shows the first rating step: the app icon, a title and message, a row of rating buttons with a
 * label under each end, and a Not now button. The rating widget is chosen by the AB_RATING_VARIANT
 * value in the A/B testing store. Awake also reports that variant as an analytics event each time
 * the dialog is created. Picking a rating hands it to a RatingController added in Awake, which
 * closes this dialog and then either sends a top rating or opens the feedback dialog. Not now
 * declines the rating through the manager.
 */
using System.Linq;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.Translation;
using Sydenor.Backend.UnityCloudServices.ABTesting;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Sys.RemoteAnalytics;
using PeldaRia;
using PeldaRia.Analytics;
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;
using TMPro;
using UnityEngine;

namespace Sydenor.UI.Common.Dialog.Rating
{
    public class RatingStarsDialog : Design3Dialog, IAddressableAnalyticView
    {
        const string SydenorLogoPath = "Images/AppIcons/app_icon_128x128";

        ABTestingManager abTestingManager = null!;
        IAnalyticEventManager analyticEventManager = null!;
        RatingController controller = null!;

        RatingWidgetView ratingView = null!;

        UIView roundedWrapper = null!;
        UIRawImage sydenorLogo = null!;
        UILabel veryBadLabel = null!;
        UILabel veryGoodLabel = null!;

        Buttons.SimpleButton declineButton = null!;
        
        IUiAnalyticsManager uiAnalyticsManager = null!;
        
        const string AnalyticsViewName = "rating-stars-dialog";
        const string CloseInteractionName = "notnow";

        protected override void Awake()
        {
            base.Awake();

            controller = AddComponent<RatingController>();
            abTestingManager = Caliburn.Micro.IoC.Get<ABTestingManager>();
            analyticEventManager = Caliburn.Micro.IoC.Get<IAnalyticEventManager>();

            // A missing key reads as "A". GetRatingView reads the same key again, so the reported
            // variant and the chosen widget agree as long as the stored value does not change in
            // between.
            var variant = abTestingManager.Store.GetString("AB_RATING_VARIANT", "A");

            analyticEventManager.SendAbTestingAnalyticsAsync("Rating_Variant", variant, "rating_stars_dialog_shown");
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

            sydenorLogo = UIRect.Create<UIRawImage>(transform, "sydenorLogo");
            sydenorLogo.Texture = Resources.Load<Texture2D>(SydenorLogoPath);
            sydenorLogo.Size = new Vector2(144f, 144f);

            SetTitle(I18n.Get("RatingTitle"));
            SetMessage(I18n.Get("RatingDescription"));
            messageLabel.HorizontalAlignment = HorizontalAlignmentOptions.Center;

            ratingView = GetRatingView();
            ratingView.name = "RatingView";
            ratingView.SetIconSize(new Vector2(80f, 80f));
            // A rating picked in the widget is routed through RatingChangedAction to the
            // controller.
            ratingView.RatingChangedAction = RatingChangedAction;

            veryBadLabel = LabelFactory.Design3.Create(transform, "veryBadLabel", LabelStyles.Text24Bold.With(alignment: TextAnchor.MiddleCenter), Consts.Colors.Design3.Text.Muted, I18n.Get("RatingVeryBad"));
            veryGoodLabel = LabelFactory.Design3.Create(transform, "veryGoodLabel", LabelStyles.Text24Bold.With(alignment: TextAnchor.MiddleCenter), Consts.Colors.Design3.Text.Muted, I18n.Get("RatingVeryGood"));

            declineButton = AddButton(I18n.Get("RatingNotNow"), action: () => controller.NotNow(this), style: DialogActionStyle.Cancel, id: CloseInteractionName);
            ButtonFactory.Design3.Style(declineButton, ButtonStyles.Tertiary.XLarge);
        }

        public override void SetPreferredSize()
        {
            base.SetPreferredSize();
            // The base height is extended by the widget, the logo and three spacings.
            Height += ratingView.Height + sydenorLogo.Height + VerticalSpacing * 3f;
        }


        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // very hard but recommended to trim sizes labels after change of locale
            veryGoodLabel.TrimSize();
            veryBadLabel.TrimSize();

            sydenorLogo.Top = 40f;
            sydenorLogo.CenterX = titleLabel.CenterX;

            titleLabel.Top = sydenorLogo.Bottom + 40f;

            messageLabel.Top = titleLabel.Bottom + 20f;
            messageLabel.CenterX = titleLabel.CenterX;

            // The widget is forced to 464 by 80 on every layout pass. Setting Left to 0 is then
            // superseded by centring the widget on the title.
            ratingView.Size = new Vector2(464f, 80f);
            ratingView.Top = messageLabel.Bottom + VerticalSpacing;
            ratingView.Left = 0f;
            ratingView.CenterX = titleLabel.CenterX;

            // The very-bad label sits 8 units under the widget's left end. The very-good label
            // shares its vertical centre and aligns to the widget's right end, so each label marks
            // one end of the scale.
            veryBadLabel.Top = ratingView.Bottom + 8f;
            veryBadLabel.Left = ratingView.Left;

            veryGoodLabel.CenterY = veryBadLabel.CenterY;
            veryGoodLabel.Right = ratingView.Right;
        }

        void RatingChangedAction(int rating)
        {
            controller.ShowFeedback(this, rating);
        }

        RatingWidgetView GetRatingView()
        {
            // "A" gives the base RatingWidgetView; any other value, including an unknown one,
            // gives RatingWidgetVariantView.
            var variant = abTestingManager.Store.GetString("AB_RATING_VARIANT", "A");
            
            switch (variant)
            {
                case "A":
                    return UIRect.Create<RatingWidgetView>(transform);
                default:
                    return UIRect.Create<RatingWidgetVariantView>(transform);
            }
        }

        public IAddressableViewAnalyticsData AnalyticPath =>
            new ViewAddressableViewAnalyticsData(AnalyticsViewName);

        public override void UpdateNavigation(UINavigation navigation)
        {
            base.UpdateNavigation(navigation);
            var declineNavigationButton = navigation.Add(declineButton.ButtonComponent);
            var buttonNavigations = ratingView.Buttons.Select(button => navigation.Add(button)).ToList();

            navigation.Default = buttonNavigations.First();
            // The middle buttons, indices 1 to Count-2, link to both neighbours; with five buttons
            // these are 1, 2 and 3. The two end buttons are linked below without wrapping. Every
            // button goes Down to Not now, and Not now goes Up to the first button. Indexing [1]
            // and [^2] needs at least two buttons.
            for (var i = 1; i < buttonNavigations.Count - 1; i++)
            {
                buttonNavigations[i]
                    .Left(buttonNavigations[i - 1])
                    .Right(buttonNavigations[i + 1])
                    .Down(declineNavigationButton);
            }

            buttonNavigations.First().Right(buttonNavigations[1]).Down(declineNavigationButton);
            buttonNavigations.Last().Left(buttonNavigations[^2]).Down(declineNavigationButton);

            declineNavigationButton.Up(buttonNavigations.First());

            // Update topology
            navigation.UpdateTopology();
        }
    }
}
