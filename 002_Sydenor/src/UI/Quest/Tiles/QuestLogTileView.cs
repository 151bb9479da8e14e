/*
 * Builds the quest log dashboard tile, which shows a background, an overlay, a title, progress and
 * coin attributes, and a progress bar of unlocked quests against all quests. Initialize creates
 * the child elements once. Set fills them from a QuestLogTileContainer and marks the tile for
 * layout. LayoutChildren then sizes the images to the tile and places the title and the progress
 * bar at fixed offsets.
 */
using IconPosition = Sydenor.UI.Common.Formatting.IconPosition;
using Sydenor.Backend.QuestLog.Content;
using Sydenor.Backend.QuestLog.Content.Container;
using Sydenor.Backend.QuestLog.Model;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Formatting;
using static Sydenor.UI.Common.Formatting.ApiFormatters;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Tiles;
using Sydenor.UI.Common.Views;
using PeldaRia.UI;
using PeldaRia.UI.Util;
using PeldaRia.Utils;
using PeldaRia.Utils.Units;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Sydenor.UI.Quest.Tiles
{
    public class QuestLogTileView : AdvancedTileView, ISettableTile<QuestLogTileContainer>
    {
        private const string BackgroundImagePath = "Images/Design3/QuestLog/background";
        private const string OverlayImagePath = "Images/Design3/QuestLog/overlay";

        private UIImage background;
        private UIImage overlay;
        protected ProgressBarView ProgressBarView;

        /// <summary>
        /// Hides the base Data with a typed view; the getter uses an "as" cast, so it yields null
        /// whenever the stored data is some other type.
        /// </summary>
        public new QuestLogTileContainer Data { get => base.Data as QuestLogTileContainer; set => base.Data = value; }

        protected override void Initialize()
        {
            base.Initialize();
            background = UIRect.Create<UIImage>(transform);
            background.name = "background";
            background.Sprite = Resources.Load<Sprite>(BackgroundImagePath);
            overlay = UIRect.Create<UIImage>(transform);
            overlay.name = "overlay";
            overlay.Sprite = Resources.Load<Sprite>(OverlayImagePath);

            titleLabel = LabelFactory.Design3.Create(transform, "titleLabel", LabelStyles.Display60, Colors.Design3.Text.Default, I18n.Get("questLogTileTitle"));
            // Moves captionTag after the images and title created above in sibling order, which in
            // Unity UI draws it on top of them.
            captionTag.SetAsLastSibling();
            ProgressBarView = UIRect.Create<ProgressBarView>(transform, "ProgressBarView");
        }

        /// <summary>
        /// The title is set before the empty check, so an empty quest list still gets a title. The
        /// attributes, detail address and progress bar are then left as an earlier call set them.
        /// </summary>
        public void Set(QuestLogTileContainer dataContainer, UnitSystem unitSystem)
        {
            SetTitle(I18n.Get("questLogTileTitle"));

            List<QuestData> quests = dataContainer.Data.Data;
            if (quests.IsNullOrEmpty())
            {
                log.Warn("Quests are empty, tile shouldn't be displayed");
                return;
            }

            titleLabel.Text = I18n.Get("questLogTileTitle");
            SetDetailPageAddress(new QuestLogDetailScreenAddress());

            QuestLogFormatter qlFormatter = new(dataContainer.Data);
            // Clears the attributes before adding the two from the formatter, so a repeated Set
            // call does not add them a second time.
            ClearAttributes();
            AddAttribute(qlFormatter.Progress, true, IconPosition.Top);
            AddAttribute(qlFormatter.Coins, true, IconPosition.Top);

            int totalQuests = quests.Count;
            // A quest counts as unlocked only when UnlockedAt is later than DateTime.MinValue, the
            // default for an unset date. For example, with 5 quests of which 2 have dates, the bar
            // gets Set(5, 2).
            int unlockedQuests = quests.Count(q => q.UnlockedAt > DateTime.MinValue);
            ProgressBarView.Set(totalQuests, unlockedQuests);
            // Asks for a new layout pass so the new attribute and bar contents get positioned.
            NeedsLayoutChildren = true;
        }

        protected override void LayoutTitleLabel()
        {
            // Returns early while titleLabel has not been created yet.
            if (titleLabel == null)
                return;

            base.LayoutTitleLabel();
            titleLabel.TrimSize(540);
            titleLabel.Left = 48;
            titleLabel.Top = 224;
        }

        private void LayoutProgressView()
        {
            ProgressBarView.TrimHeight();
            // Leaves a 48-unit margin on both sides. On a 600-wide tile the bar is 504 wide and
            // runs from 48 to 552, with its bottom edge 40 above the tile's bottom.
            ProgressBarView.Width = Width - 96;
            ProgressBarView.Left = 48;
            ProgressBarView.Bottom = Height - 40;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The background and overlay are stretched to the tile's full size after the base
            // layout has run.
            background.Size = Size;
            overlay.Size = Size;
            LayoutProgressView();
        }
    }
}
