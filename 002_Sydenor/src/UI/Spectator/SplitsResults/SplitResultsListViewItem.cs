/*
 * Builds one row of the split results list: rank, avatar, country flag, name, team and time gap
 * laid out left to right, plus a highlight frame for the followed rider. Initialize creates the
 * child views once. LayoutChildren sizes them on each layout pass. SetResult fills them for one
 * rider, so it relies on Initialize having created the fields.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using PeldaRia.Utils.Formatters;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Spectator.SplitsResults
{
    public class SplitResultsListViewItem : UIListViewItem
    {
        private static readonly Color lightBackground = Colors.Black25;
        private static readonly Color darkBackground= Colors.Black50;

        private const string HighlightSprite = "Images/Backgrounds/frame";
        /// <summary>
        /// Pixels left empty at the right edge of the row's columns. SplitsResultsView keeps its
        /// own header margin of the same 75, so the titles end where the columns end.
        /// </summary>
        private const int MarginRight = 75;

        /// <summary>
        /// Row height in pixels, also used by SplitsResultsView as the height of its list header.
        /// </summary>
        public const int ViewHeight = 45;

        UIRect layoutRect;
        UILabel rankLabel;
        AvatarView avatarView;
        UIRect countryHolder;
        CountryFlagImage countryFlagImage;
        UILabel teamLabel;
        UILabel nameLabel;
        UILabel timeGapLabel;
        UIImage frame;

        protected override void Initialize()
        {
            base.Initialize();
            // A HorizontalLayoutGroup with 10 px spacing places the columns. Their widths come
            // from the LayoutElement added to each child, not from forced expansion.
            layoutRect = UIRect.Create<UIRect>(transform, "layoutRect");
            var layout = layoutRect.AddComponent<HorizontalLayoutGroup>();
            layout.childForceExpandHeight = false;
            layout.childForceExpandWidth = false;
            layout.childAlignment = TextAnchor.MiddleLeft;
            layout.spacing = 10;

            // The frame is a child of the row itself rather than of layoutRect, so the layout
            // group doesn't place it and it can span the whole row. It stays hidden until
            // SetResult marks the row as followed.
            frame = UIRect.Create<UIImage>(transform,"frame");
            frame.Sprite = Resources.Load<Sprite>(HighlightSprite);
            frame.Active = false;
            frame.ImageType = Image.Type.Sliced;

            rankLabel = LabelFactory.Create(layoutRect.transform, 19,Fonts.DriveMonoExtraBold);
            rankLabel.name = "rankLabel";
            rankLabel.Color = Colors.White;
            rankLabel.Alignment = TextAnchor.MiddleCenter;
            var rankLabelLayoutElement = rankLabel.AddComponent<LayoutElement>();
            rankLabelLayoutElement.preferredWidth = 45;
            rankLabelLayoutElement.minWidth = 45;
            rankLabelLayoutElement.preferredHeight = ViewHeight;

            avatarView = UIRect.Create<AvatarView>(layoutRect.transform);
            avatarView.BorderWidth = 2;
            avatarView.Size = new Vector2(34, 34);
            var avatarLayoutElement = avatarView.AddComponent<LayoutElement>();
            avatarLayoutElement.preferredWidth = avatarView.Width;
            avatarLayoutElement.minWidth = avatarView.Width;
            avatarLayoutElement.preferredHeight = avatarView.Height;
            
            countryHolder = UIRect.Create<UIRect>(layoutRect.transform, "countryHolder");
            var countryHolderLayoutElement = countryHolder.AddComponent<LayoutElement>();
            countryHolderLayoutElement.preferredWidth = 39;
            countryHolderLayoutElement.minWidth = 39;
            countryHolderLayoutElement.preferredHeight = ViewHeight;
            
            countryFlagImage = UIRect.Create<CountryFlagImage>(countryHolder.transform, "countryFlagImage");
            countryFlagImage.Size = new Vector2(33, 22);

            // The name column has a fixed 200 px and no flexible width, so it keeps the same width
            // in every row whatever the name length.
            nameLabel = LabelFactory.Create(layoutRect.transform, 16,FontTypeFace.Proportional);
            nameLabel.name = "nameLabel";
            nameLabel.Color = Colors.White;
            nameLabel.Alignment = TextAnchor.MiddleLeft;
            nameLabel.VerticalOverflow = VerticalWrapMode.Overflow;
            var nameLabelLayoutElement = nameLabel.AddComponent<LayoutElement>();
            nameLabelLayoutElement.flexibleWidth = 0;
            nameLabelLayoutElement.preferredWidth = 200;
            nameLabelLayoutElement.minWidth = 200;

            teamLabel = LabelFactory.Create(layoutRect.transform, 16,FontTypeFace.Proportional);
            teamLabel.name = "teamLabel";
            teamLabel.Color = Colors.White;
            teamLabel.Alignment = TextAnchor.MiddleCenter;
            teamLabel.VerticalOverflow = VerticalWrapMode.Overflow;

            // set label as autosize type
            teamLabel.EnableAutoSizing = true;
            teamLabel.FontSizeMax = 16;
            teamLabel.FontSizeMin = 12;

            var teamLabelLayoutElement = teamLabel.AddComponent<LayoutElement>();
            // This is the only column with flexible width. It takes what is left after the fixed
            // columns (45, 34, 39, 200 and 170 px plus spacing).
            teamLabelLayoutElement.flexibleWidth = 1;
            teamLabelLayoutElement.preferredHeight = 30;

            timeGapLabel = LabelFactory.Create(layoutRect.transform, 16, Fonts.DriveMonoExtraBold);
            timeGapLabel.name = "timeGapLabel";
            timeGapLabel.Color = Colors.White;
            timeGapLabel.Alignment = TextAnchor.MiddleRight;

            var timeGapLabelLayoutElement = timeGapLabel.AddComponent<LayoutElement>();
            timeGapLabelLayoutElement.preferredWidth = 170;
            timeGapLabelLayoutElement.minWidth = 170;
            timeGapLabelLayoutElement.preferredHeight = 30;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // The columns are narrowed by MarginRight. For an 800 px wide row they share 725 px,
            // while the frame still spans all 800.
            layoutRect.Size = new Vector2(Size.x - MarginRight, Size.y);
            frame.Size = Size;
            // A coroutine starts on every layout pass and centres the flag in its holder one frame
            // later, after this frame has finished.
            StartCoroutine(LayoutInNextFrame());
        }

        private IEnumerator LayoutInNextFrame()
        {
            yield return null;
            countryFlagImage.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
        }

        public void SetResult(int rank, Color riderColor, string avatarUrl, string userName, string countryCode, string teamName, double splitTime, double splitLeaderTime, bool followedRider)
        {
           
            countryFlagImage.CountryCode = countryCode;
            // The flag is shown only when setting the code produced a texture. Otherwise its
            // column stays blank but keeps its width.
            countryFlagImage.Active = countryFlagImage.Texture != null;

            teamLabel.Text = teamName;
            // Rows alternate shades by rank: rank 1 gets the darker Black50, rank 2 the lighter
            // Black25, and so on.
            BackgroundColor = rank % 2 == 0 ? lightBackground : darkBackground;
            rankLabel.Text = $"{rank}.";
            avatarView.Url = avatarUrl;
            avatarView.BackgroundColor = riderColor;
            nameLabel.Text = userName;
            frame.Active = followedRider;
            // The frame colour is updated only for the followed rider, since other rows just hide
            // the frame.
            if (followedRider)
            {
                frame.Color = riderColor;
            }
            // The doubles are compared exactly. The leader, or anyone with an identical time,
            // shows the full split time in Style5. Everyone else shows a "+" gap, e.g. 125.4
            // against a leader's 120.0 formats the 5.4 difference with Style13.
            if (splitTime == splitLeaderTime)
            {
                timeGapLabel.Text = TimeFormatter.Format(splitTime, TimeFormat.Style5);
            }
            else
            {
                timeGapLabel.Text = "+" + TimeFormatter.Format(splitTime - splitLeaderTime, TimeFormat.Style13);
            }
        }
    }
}
