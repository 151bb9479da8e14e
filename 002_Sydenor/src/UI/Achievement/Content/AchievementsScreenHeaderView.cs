/*
 * Builds the header of the achievements overview: a title, a points progress bar with a trophy
 * icon, and three stat columns. The columns cover completed challenges, outdoor achievements and
 * indoor achievements, each with a badge image, a title and a value. Initialize creates the
 * widgets and two thin dividers once, and Populate writes the counts from
 * AchievementsScreenHeaderViewModel. LayoutChildren then lays the columns out from the right edge
 * leftwards. The main text box is limited to 60% of the horizontal space so the columns fit beside
 * it.
 */
using Sydenor.Backend.Achievement.Model;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Translation;
using Sydenor.UI.Achievement.Content.ControlComponents;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using Resources = UnityEngine.Resources;
using UnityEngine;

namespace Sydenor.UI.Achievement.Content
{
    public class AchievementsScreenHeaderView : ProgressDetailHeaderView<DetailPageContainer<AchievementsScreenHeaderViewModel>>
    {
        /// <summary>
        /// All three column images share this 64 by 64 size.
        /// </summary>
        private static readonly Vector2 BadgeSize = new Vector2(64, 64);
        
        private const string ChallengesBadgeImagePath = "Images/Design3/Achievements/challenges";
        private const string OutdoorBadgeImagePath = "Images/Design3/Achievements/outdoor";
        private const string IndoorBadgeImagePath = "Images/Design3/Achievements/indoor";

        private UIImage challengesImage;
        private UILabel challengesTitleLabel;
        private UILabel challengesValueLabel;
        
        private UIImage outdoorImage;
        private UILabel outdoorTitleLabel;
        private UILabel outdoorValueLabel;
        
        private UIImage indoorImage;
        private UILabel indoorTitleLabel;
        private UILabel indoorValueLabel;
        
        private UIImage delimiter;
        private UIImage delimiter2;

        /// <summary>
        /// For example, with HorizontalSpace 1600 the main box is at most 960 wide, even if the
        /// base class allows more.
        /// </summary>
        protected override float MainBoxWidth => Mathf.Min(base.MainBoxWidth, HorizontalSpace * 0.6f);

        protected override void Initialize()
        {
            base.Initialize();

            ProgressView.Icon.Sprite = Resources.Load<Sprite>("Images/Design3/Achievements/icon-trophy");
            
            challengesImage = UIRect.Create<UIImage>(transform);
            challengesImage.Sprite = Resources.Load<Sprite>(ChallengesBadgeImagePath);
            challengesImage.Size = BadgeSize;

            challengesTitleLabel = LabelFactory.Design3.Create(transform, "challengesTitleLabel", LabelStyles.Text16Bold, Colors.Design3.Text.Muted, I18n.Get("AchievementsHeaderCompletedChallengesTitle").ToUpper());
            challengesValueLabel = LabelFactory.Design3.Create(transform, "challengesValueLabel", LabelStyles.Text20Bold, Colors.Design3.Text.Default);
            
            outdoorImage = UIRect.Create<UIImage>(transform);
            outdoorImage.Sprite = Resources.Load<Sprite>(OutdoorBadgeImagePath);
            outdoorImage.Size = BadgeSize;
            
            outdoorTitleLabel = LabelFactory.Design3.Create(transform, "outdoorTitleLabel", LabelStyles.Text16Bold, Colors.Design3.Text.Muted, I18n.Get("AchievementsHeaderCompletedOutdoorTitle").ToUpper());
            outdoorValueLabel = LabelFactory.Design3.Create(transform, "outdoorValueLabel", LabelStyles.Text20Bold, Colors.Design3.Text.Default);
            
            indoorImage = UIRect.Create<UIImage>(transform);
            indoorImage.Sprite = Resources.Load<Sprite>(IndoorBadgeImagePath);
            indoorImage.Size = BadgeSize;
            
            indoorTitleLabel = LabelFactory.Design3.Create(transform, "indoorTitleLabel", LabelStyles.Text16Bold, Colors.Design3.Text.Muted, I18n.Get("AchievementsHeaderCompletedIndoorTitle").ToUpper());
            indoorValueLabel = LabelFactory.Design3.Create(transform, "indoorValueLabel", LabelStyles.Text20Bold, Colors.Design3.Text.Default);
            delimiter = UIRect.Create<UIImage>(transform);
            // Each divider is 2 wide and 96 tall; LayoutChildren places one between each pair of
            // columns.
            delimiter.Size = new Vector2(2, 96);
            delimiter.Color = Colors.Workouts.White16;
            delimiter2 = UIRect.Create<UIImage>(transform);
            delimiter2.Size = new Vector2(2, 96);
            delimiter2.Color = Colors.Workouts.White16;
        }
        
        protected override void Populate()
        {
            AchievementsScreenHeaderViewModel header = ContentContainer.Data;
            SetTitle(header.Title);
            // Arguments are total then earned, matching the detail header's call order of total
            // then current.
            ProgressView.SetProgress(header.AchievementsPointsTotal,  header.AchievementsPointsEarned);

            // Outdoor and indoor values read "completed / total", for example "3 / 10"; the
            // challenges column shows only the completed count.
            outdoorValueLabel.Text = $"{header.OutdoorAchievementsCountCompleted} / {header.OutdoorAchievementsCountTotal}";
            indoorValueLabel.Text = $"{header.IndoorAchievementsCountCompleted} / {header.IndoorAchievementsCountTotal}";
            challengesValueLabel.Text = $"{header.CompletedChallengesCount}";
            
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // x starts at the right margin and moves left. Each column's title is right-aligned to
            // x. x then jumps 48 past the title's left edge for a divider and another 48 past the
            // divider for the next column. This chain yields challenges, outdoor, indoor from
            // right to left.
            float x = Width - LeftMargin;

            // Labels are trimmed first because Left, CenterX and every later x come from the
            // trimmed widths. Skipping this would space the columns by stale sizes.
            challengesTitleLabel.TrimSize();
            challengesValueLabel.TrimSize();
            outdoorTitleLabel.TrimSize();
            outdoorValueLabel.TrimSize();
            indoorTitleLabel.TrimSize();
            indoorValueLabel.TrimSize();

            // Title tops are fixed at 148. The image sits 8 above its title and the value 8 below,
            // both centered on the title's center x.
            challengesTitleLabel.Right = x;
            challengesTitleLabel.Top = 148;
            challengesImage.CenterX = challengesTitleLabel.CenterX;
            challengesImage.Bottom = challengesTitleLabel.Top - 8;
            
            challengesValueLabel.CenterX = challengesTitleLabel.CenterX;
            challengesValueLabel.Top = challengesTitleLabel.Bottom + 8;
           
            x = challengesTitleLabel.Left - 48;
            delimiter.Right = x;
            // The divider top is 17 below the badge top, and delimiter2 copies it so both dividers
            // line up.
            delimiter.Top = challengesImage.Top + 17;
            
            x = delimiter.Left - 48;
            outdoorTitleLabel.Right = x;
            outdoorTitleLabel.Top = 148;
            outdoorImage.CenterX = outdoorTitleLabel.CenterX;
            outdoorImage.Bottom = outdoorTitleLabel.Top - 8;
            
            outdoorValueLabel.CenterX = outdoorTitleLabel.CenterX;
            outdoorValueLabel.Top = outdoorTitleLabel.Bottom + 8;
            
            x = outdoorTitleLabel.Left -48;
            delimiter2.Right = x;
            delimiter2.Top = delimiter.Top;
            
            x = delimiter2.Left - 48;
            indoorTitleLabel.Right = x;
            indoorTitleLabel.Top = 148;
            indoorImage.CenterX = indoorTitleLabel.CenterX;
            indoorImage.Bottom = indoorTitleLabel.Top - 8;
            
            indoorValueLabel.CenterX = indoorTitleLabel.CenterX;
            indoorValueLabel.Top = indoorTitleLabel.Bottom + 8;
        }
    }
}
