/*
 * Shows the action row of a global challenge detail page: a join button, a more-info button and a
 * rounded info strip with the stage badge, the distance needed to qualify, and the user's
 * contributed distance over that target. Initialize builds every element once, with the strip and
 * join button inactive. Populate reads ContentContainer.Data, picks which of the strip or join
 * button to show from Joined and IsCompleted, fills the texts and sets NeedsLayoutChildren.
 * LayoutChildren then places the strip's parts left to right and puts the more-info button after
 * whichever element is visible, and GetNodes offers only active buttons to navigation.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.GlobalChallenge.Model;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Utils;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.GlobalChallenge.Content.ControlComponents;
using PeldaRia.UI;
using UnityEngine;


namespace Sydenor.UI.GlobalChallenge.Content {

    public class GlobalChallengeDetailActionButtonsView : ActionButtonsView<DetailPageButtonsContainer<GlobalChallengeButtonsViewModel>> {
        private const float PreferredInfoWrapperHeight = 120;
        private const float StageImageSize = 80;
        private const float StageDescWidth = 280;
        private const float CommonSpace = 40;
        protected override float BottomMargin => StageImageSize;

        private SimpleButton joinButton;
        private SimpleButton moreInfoButton;
        private UIView infoWrapper;
        private UICachedRawImageView stageImage;
        private UIImageLabel stageContributedLabel;
        private UILabel stageTargetLabel;
        private UILabel stageTargetDescriptionLabel;

        private GlobalChallengeButtonsControlComponent controlComponent;

        /// <summary>
        /// The control component is created here because Initialize binds the join button to its
        /// RegisterToChallengeAsync, so it has to exist by then.
        /// </summary>
        protected override void Awake() {
            base.Awake();
            controlComponent = AddComponent<GlobalChallengeButtonsControlComponent>();
        }

        protected override void Initialize() {
            base.Initialize();

            // The strip starts inactive; Populate shows it only for a joined challenge that is not
            // completed.
            infoWrapper = UIRect.Create<UIView>(scrollView.Content.transform, "infoWrapper");
            infoWrapper.BackgroundColor = Colors.Design3.Background.Canvas;
            infoWrapper.Active = false;

            stageImage = UIRect.Create<UICachedRawImageView>(infoWrapper.transform, "stageImage");
            stageImage.Size = new Vector2(StageImageSize, StageImageSize);
            // The badge stays transparent until its texture has loaded, then turns white, so
            // nothing is drawn while the download runs.
            stageImage.Color = Colors.Clear;
            stageImage.Loaded += () => {
                                    stageImage.Color = Colors.White;
                                };

            stageContributedLabel = LabelFactory.Design3.CreateImageLabel(infoWrapper.transform, "stageContributedLabel", LabelStyles.Text28Bold,
                                                                          Colors.Design3.Text.Accent, null,
                                                                          "Images/Design3/ValueIcons/icon-distance");
            stageContributedLabel.Image.Color = Colors.Design3.Text.Accent;
            stageTargetLabel = LabelFactory.Design3.Create(infoWrapper.transform, "stageContributedLabel", LabelStyles.Text28Bold, Colors.Design3.Text.Muted);
            stageTargetDescriptionLabel = LabelFactory.Design3.Create(infoWrapper.transform, "stageTargetDescriptionLabel", LabelStyles.Text20Bold, Colors.Design3.Text.Muted);

            Sprite inviteFriendsIcon = Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-hyperlink");

            // Registration runs through the control component as an async action; the button stays
            // inactive until Populate decides it applies.
            joinButton = AddButton("joinButton", ButtonStyles.Accent.Jumbo, I18n.Get("GlobalChallengeDetailJoinChallengeButton"), Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-user_plus"), asyncAction: controlComponent.RegisterToChallengeAsync);
            joinButton.Active = false;
            // No action is attached here; Populate sets it once the view model's web URL is known.
            moreInfoButton = AddButton("moreInfoButton", ButtonStyles.Tertiary.XLargeHyperlink, I18n.Get("GlobalChallengeDetailMoreInfoButton"), inviteFriendsIcon);
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();
            infoWrapper.Position = Vector2.zero;
            infoWrapper.Height = PreferredInfoWrapperHeight;
            infoWrapper.SetCornerRadius(60f);
            
            // Labels are trimmed before any position is read so the row uses the current text
            // widths.
            stageContributedLabel.TrimSize();
            stageTargetDescriptionLabel.TrimSize(StageDescWidth);

            stageImage.Left = CommonSpace;
            stageImage.CenterY = infoWrapper.CenterY;

            // The description sits 24 units right of the badge, then the contributed value and the
            // " / target" label follow so they read as one figure.
            stageTargetDescriptionLabel.Left = stageImage.Right + 24;
            stageTargetDescriptionLabel.CenterY = stageImage.CenterY;
            stageContributedLabel.Left = stageTargetDescriptionLabel.Right + CommonSpace;
            stageContributedLabel.CenterY = stageTargetDescriptionLabel.CenterY;
            stageTargetLabel.Left = stageContributedLabel.Right;
            stageTargetLabel.CenterY = stageContributedLabel.CenterY;

            // The fixed part adds up to 24*2 + 16*2 + 40*2 + 24 = 184; with an 80 badge and labels
            // 200, 100 and 80 wide the strip is 184 + 80 + 200 + 100 + 80 = 644 wide.
            infoWrapper.Width = 24f * 2 + 16 * 2 + CommonSpace * 2 + 24f + stageImage.Width + stageTargetDescriptionLabel.Width + stageContributedLabel.Width + stageTargetLabel.Width;
            
            // The more-info button follows the strip, 40 units after it, when the strip is shown.
            // Otherwise it follows the join button by 24 units, or sits at 0 when both are hidden.
            if (infoWrapper.Active) {
                moreInfoButton.Left = infoWrapper.Right + CommonSpace;
            } else {
                moreInfoButton.Left = joinButton.Active ? joinButton.Right + 24 : 0;
                
            }
        }

        protected override void Populate() {
            base.Populate();
            var vm = ContentContainer.Data;
            // With no data the view keeps whatever the previous Populate set.
            if (vm == null) {
                return;
            }

            // Three cases: joined and still running shows the strip; not joined and still running
            // shows the join button; completed shows neither.
            infoWrapper.Active = vm.Joined && !vm.IsCompleted;
            joinButton.Active = !vm.Joined && !vm.IsCompleted;
            // An empty badge URL leaves the previously loaded image in place.
            if (!string.IsNullOrEmpty(vm.StageBadgeUrl)) {
                stageImage.Url = vm.StageBadgeUrl;
            }

            stageTargetDescriptionLabel.Text = I18n.Get("GlobalChallengeDetailLabelContributed", Units.FormatDistance(vm.MetersPerTierToQualify, vm.UnitSystem));
            stageTargetDescriptionLabel.TrimSize(StageDescWidth);

            // A null formatted distance becomes an empty label instead of a null text.
            stageContributedLabel.Text = Units.FormatDistance(vm.CurrentStageUserContributedMeters, vm.UnitSystem) ?? "";
            stageContributedLabel.TrimSize();
            stageTargetLabel.Text = " / " + Units.FormatDistance(vm.MetersPerTierToQualify, vm.UnitSystem);
            stageTargetLabel.TrimSize();

            // The lambda captures this view model, so the button opens the URL of the most recent
            // Populate.
            moreInfoButton.Action = () => controlComponent.OpenMoreInfoUrl(vm.WebUrl);
            
            // Texts and visibility changed, so the row must be laid out again.
            NeedsLayoutChildren = true;
        }

        protected override List<Node> GetNodes(UINavigation navigation) {
            // Both buttons are added and then filtered by Rect.Active, so after joining only the
            // more-info node is returned.
            return new List<Node> {
                       navigation.Add(joinButton.ButtonComponent, null),
                       navigation.Add(moreInfoButton.ButtonComponent, null)
                   }.Where(item => item.Rect.Active)
                    .ToList();
        }
    }
}
