/*
 * Renders a long-term challenge tile showing its title, background image, registered-user count,
 * an ends-in or ended line, joined and done tags, a join button and a stage progress bar. Awake
 * adds the control component and Initialize creates the child views. Set takes the challenge from
 * the container, fills every child and wires the tile's button to show an explanation of the
 * challenge. LayoutChildren then stacks the children from the bottom edge upward, placing the
 * title last above the progress bar. The join button only signals that joining is possible; it
 * takes no clicks or navigation itself.
 */
using Consts = Sydenor.UI.Common.Consts;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Formatting;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Tiles;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.LongTermChallenge;
using Sydenor.Backend.LongTermChallenge.Content.Container;
using Sydenor.Backend.LongTermChallenge.Model;
using Sydenor.Backend.Translation;

using PeldaRia.UI;
using PeldaRia.Utils.Threading;
using PeldaRia.Utils.Units;

using System.Linq;
using TMPro;
using UnityEngine;
using Sydenor.UI.Common.Tiles.Widgets;
using Sydenor.UI.LongTermChallenge.Tiles.Widgets;

namespace Sydenor.UI.LongTermChallenge.Tiles
{
    public class LongTermChallengeTileView : AdvancedTileView, ISettableTile<LongTermChallengeTileContainer>
    {
        private LongTermChallengeTileControlComponent controlComponent;

        private TileTagView joinedTag;
        private TileTagView doneTag;

        private UIImageLabel registeredUsersLabel;

        private UIImage endsInIcon;
        private UILabel endsInLabel;

        private SimpleButton joinButton;

        private LongTermChallengeProgressView progressView;

        /// <summary>
        /// Hides the base Data with a typed view; the getter returns null when the base holds a
        /// different type.
        /// </summary>
        public new LongTermChallengeTileContainer Data
        {
            get => base.Data as LongTermChallengeTileContainer;
            set => base.Data = value;
        }

        protected override void Awake()
        {
            base.Awake();

            controlComponent = this.AddComponent<LongTermChallengeTileControlComponent>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            joinedTag = AddTag("Images/Design3/Tiles/icon-tag-checkmark", I18n.Get("JoinedTag").ToUpper(), Consts.Colors.Design3.NonContextual.Eucalyptus.Default, Consts.Colors.Design3.NonContextual.DarkInkBlue.Default, Consts.Colors.Design3.NonContextual.DarkInkBlue.Default);
            doneTag = AddTag("Images/Design3/Tiles/icon-tag-checkmark", I18n.Get("DoneTag").ToUpper(), Consts.Colors.Design3.NonContextual.JonquilYellow.Default, Consts.Colors.Design3.NonContextual.DarkInkBlue.Default, Consts.Colors.Design3.NonContextual.DarkInkBlue.Default);

            registeredUsersLabel = ImageLabelFactory.Design3.Create(transform, "registeredUsersLabel", LabelStyles.Text24Bold, Resources.Load<Sprite>("Images/Design3/LongTermChallenge/Icons/icon-user-check"), Consts.Colors.Design3.Text.Default, null);
            // Enlarges the icon to match the clock icon beside it, which is also 40 by 40.
            registeredUsersLabel.Image.Size = new Vector2(40f, 40f);

            endsInIcon = UIRect.Create<UIImage>(transform, "endsInIcon");
            endsInIcon.Size = new Vector2(40f, 40f);
            endsInIcon.Sprite = Resources.Load<Sprite>("Images/Design3/LongTermChallenge/Icons/icon-clock-outline");
            endsInLabel = LabelFactory.Design3.Create(transform, "endsInLabel", LabelStyles.Text24Bold, Consts.Colors.Design3.Text.Default, null);
            endsInLabel.EnableWordWrapping = true;

            joinButton = ButtonFactory.Design3.Create(transform, "joinButton", ButtonStyles.Accent.Large, I18n.Get("ChallengeTileJoinButtonShort"));
            // Navigation, interaction and raycasts are all off, so the button never receives a tap
            // itself.
            joinButton.DisableNavigation();
            joinButton.Interactable = false;
            joinButton.RaycastTarget = false;

            progressView = UIRect.Create<LongTermChallengeProgressView>(transform);
            progressView.name = nameof(progressView);
        }

        /// <summary>
        /// The unit system argument is not used here.
        /// </summary>
        public void Set(LongTermChallengeTileContainer dataContainer, UnitSystem unitSystem)
        {
            var challenge = dataContainer.Data.Data;

            SetDetailPageAddress(AddressRegistry.DetailAddress.LongTermChallenge.Page);

            // The handler is added rather than replaced, and it captures the challenge from this
            // call.
            OnButtonClick += () =>
            {
                controlComponent.TryShowExplanation(challenge.Title, challenge.Description, challenge.GetMainReward());
            };

            SetTitle(challenge.Title);
            backgroundImage.Url = challenge.ImageUrl;
            registeredUsersLabel.Text = challenge.RegisteredUsersCount.ToString();
            endsInLabel.Text = GetChallengeEndText(challenge);

            joinButton.Active = !challenge.UserData.HasJoined && !challenge.HasEnded();
            // Joined and done never show together: done means every stage is completed, and joined
            // means joined but not yet done.
            joinedTag.Active = challenge.UserData.HasJoined && !challenge.UserCompletedAllStages();
            doneTag.Active = challenge.UserCompletedAllStages();

            progressView.SetStages(challenge.Stages);
            progressView.Value = challenge.GetUserChallengeProgressValue();

            var currentStage = challenge.GetCurrentStage();
            string progressText;
            if (challenge.UserCompletedAllStages())
            {
                progressText = I18n.Get("LongTermChallengeAllStagesCompleted");
            }
            else if (challenge.UserCompletedStage(currentStage.Id))
            {
                progressText = I18n.Get("LongTermChallengeCurrentStageCompleted");
            }
            else
            {
                // Uses a one-based stage number: a current stage third in the list gives 3.
                progressText = I18n.Get("LongTermChallengeRideStageNow", challenge.Stages.IndexOf(currentStage) + 1);
            }
            progressView.SetProgressText(progressText);

            // The progress text is still set, but for an ended challenge the panel holding it is
            // hidden.
            if (challenge.HasEnded())
            {
                progressView.HideProgressPanel();
            }

            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Works bottom-up with 48 margins. The user count sits at the bottom left, the join button
        /// at the right on the same center line, and the clock and its label between them. The
        /// progress bar sits 32 above the button and the title 24 above the bar.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            registeredUsersLabel.TrimSize();
            registeredUsersLabel.Left = 48f;
            registeredUsersLabel.Bottom = Height - 48f;

            joinButton.SetPreferredSize();
            joinButton.Right = Width - 48f;
            joinButton.CenterY = registeredUsersLabel.CenterY;

            endsInIcon.Left = registeredUsersLabel.Right + 32f;
            endsInIcon.CenterY = registeredUsersLabel.CenterY;
            
            // Gives the ends-in label the space up to the button minus 40, but never less than
            // 100. Example: button left 600 and icon right 300 give 260.
            var endsInLabelMaxWidth = Mathf.Max(100f, (joinButton.Left - endsInIcon.Right) - 40f); 
            endsInLabel.TrimSize(endsInLabelMaxWidth);
            endsInLabel.Left = endsInIcon.Right + 8f;
            endsInLabel.CenterY = endsInIcon.CenterY;

            progressView.Width = Width - 96f;
            // Spans the width minus 48 on each side.
            progressView.SetPreferredHeight(8f);
            progressView.CenterX = Width / 2f;
            progressView.Bottom = joinButton.Top - 32f;

            titleLabel.Bottom = progressView.Top - 24f;
        }

        /// <summary>
        /// Converts the end date to UTC before subtracting the current UTC time, so the remaining
        /// time is not skewed by local offsets.
        /// </summary>
        private static string GetChallengeEndText(LongTermChallengeData challenge)
        {
            if (challenge.HasEnded())
            {
                return I18n.Get("ChallengeTileViewChallengeEndedLabel");
            }
            else
            {
                return I18n.Get("ChallengeTileViewChallengeEndsInLabel", (challenge.EndDate.ToUniversalTime() - System.DateTime.UtcNow).Abbreviate());
            }
        }
    }
}
