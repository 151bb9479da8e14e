/*
 * Black header row above the riders list, with localized column titles in a horizontal layout
 * group. The columns run name, team, W/kg, speed, then distance or time gap. Every column except
 * team has a fixed width, and team takes the width left over. LayoutChildren fits the group
 * between the left and right margins.
 */
using Sydenor.Backend.Translation;
using PeldaRia.UI;
using PeldaRia.UI.ListView;

using UnityEngine;
using UnityEngine.UI;

using Sydenor.UI.Common;
using Sydenor.UI.Common.Factories;

namespace Sydenor.UI.Training.RidersList
{
	public class RidersListHeaderView: UIView
	{
		private const int HeaderRectMarginLeft = 127;
		public const int HeaderRectMarginRight = 25;

		protected UIRect headerTitlesRect;
        protected UILabel speedLabel;
		private UILabel nameLabel;
		private UILabel teamLabel;
		private UILabel distanceTimeLabel;
		private UILabel wKgLabel;

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Sydenor.UI.Common.Consts.Colors.Black;
            // Only the first two corners are rounded; RidersViewBase rounds the last two of its
            // own rect.
            CornerRadius = new Vector4(16f, 16f, 0, 0);

            headerTitlesRect = UIRect.Create<UIRect>(transform, "headerTitlesRect");
            HorizontalLayoutGroup layout = headerTitlesRect.AddComponent<HorizontalLayoutGroup>();
            layout.spacing = 3;
            // No forced expansion, so the LayoutElement widths alone set each column's size.
            layout.childForceExpandHeight = false;
            layout.childForceExpandWidth = false;
            layout.childAlignment = TextAnchor.MiddleLeft;

            nameLabel = LabelFactory.Create(headerTitlesRect.transform, I18n.Training.Get("riderViewRiderNameLabel"));
            nameLabel.name = "nameLabel";
            nameLabel.Alignment = TextAnchor.MiddleLeft;
            nameLabel.Color = Sydenor.UI.Common.Consts.Colors.White;
            LayoutElement nameLayoutElement = nameLabel.AddComponent<LayoutElement>();
            // Min width equal to preferred width keeps the column at 134 even when space runs
            // short.
            nameLayoutElement.preferredWidth = 134;
            nameLayoutElement.minWidth = 134;
            nameLayoutElement.preferredHeight = 45;

			teamLabel = LabelFactory.Create(headerTitlesRect.transform, I18n.Training.Get("Team"));
			teamLabel.name = "teamLabel";
			teamLabel.Alignment = TextAnchor.MiddleCenter;
			teamLabel.Color = Sydenor.UI.Common.Consts.Colors.White;
			LayoutElement teamLayoutElement = teamLabel.AddComponent<LayoutElement>();
			// Team is the only flexible element, so it absorbs all remaining width.
			teamLayoutElement.flexibleWidth = 1;
			teamLayoutElement.preferredHeight = 45;

			speedLabel = LabelFactory.Create(headerTitlesRect.transform, I18n.Training.Get("statisticsSpeedTitle"));
            speedLabel.name = "speedLabel";
            speedLabel.Color = Sydenor.UI.Common.Consts.Colors.White;
            speedLabel.Alignment = TextAnchor.MiddleRight;
            // Added now, but its widths are set further down.
            speedLabel.AddComponent<LayoutElement>();

            distanceTimeLabel = LabelFactory.Create(headerTitlesRect.transform, I18n.Training.Get("riderViewRiderDistanceOrTimeGapLabel"));
            distanceTimeLabel.name = "distanceTimeLabel";
            distanceTimeLabel.Color = Sydenor.UI.Common.Consts.Colors.White;
            distanceTimeLabel.Alignment = TextAnchor.MiddleRight;
            LayoutElement distanceTimeLabelLayoutElement = distanceTimeLabel.AddComponent<LayoutElement>();
            distanceTimeLabelLayoutElement.preferredWidth = 160;
            distanceTimeLabelLayoutElement.minWidth = 160;
            distanceTimeLabelLayoutElement.preferredHeight = 45;
            // Auto sizing turns on only when the translated title is wider than its 160 column.
            distanceTimeLabel.EnableAutoSizing = distanceTimeLabel.GetTrimmedSize().x > 160;

            wKgLabel = LabelFactory.Create(headerTitlesRect.transform, I18n.Training.Get("statisticsWpkgTitle"));
            wKgLabel.name = "wKgLabel";
            wKgLabel.Color = Sydenor.UI.Common.Consts.Colors.White;
            wKgLabel.Alignment = TextAnchor.MiddleRight;
            LayoutElement wPGLayoutElement = wKgLabel.AddComponent<LayoutElement>();
            wPGLayoutElement.preferredWidth = 114;
            wPGLayoutElement.minWidth = 114;
            wPGLayoutElement.preferredHeight = 45;
            // Created last but moved to index 2, after name and team, so W/kg appears before speed
            // and distance.
            wKgLabel.transform.SetSiblingIndex(2);

            LayoutElement speedRightLayoutElement = speedLabel.GetComponent<LayoutElement>();
            speedRightLayoutElement.preferredWidth = 114;
            speedRightLayoutElement.minWidth = 114;
            speedRightLayoutElement.preferredHeight = 45;
            // Same check as for the distance column, against speed's 114 width.
            speedLabel.EnableAutoSizing = speedLabel.GetTrimmedSize().x > 114;
		}

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // A 1000-wide header gives the group 1000 - 127 - 25 = 848, starting 127 from the
            // left.
            headerTitlesRect.Size = new Vector2(Size.x - HeaderRectMarginLeft - HeaderRectMarginRight, Size.y);
            headerTitlesRect.Top = 0;
            headerTitlesRect.Left = Left + HeaderRectMarginLeft;
        }
    }
}
