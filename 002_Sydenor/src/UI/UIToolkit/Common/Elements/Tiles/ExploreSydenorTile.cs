/*
 * Shows a quest log summary: the number of unlocked quests against the total, the coins summed
 * over all quests, a segmented progress bar and a caption tag. A click opens the quest log detail
 * screen. A quest counts as unlocked only when UnlockedAt is later than DateTime.MinValue, so a
 * default UnlockedAt means locked. The attribute row and the progress bar both use that rule.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.QuestLog.Content;
using Sydenor.Backend.QuestLog.Model;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Consts;
using static Sydenor.UI.Common.Formatting.ApiBaseFormatters;
using Sydenor.UI.UIToolkit.Common.Elements.Parts;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using System.Linq;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements.Tiles
{
    public class ExploreSydenorTile : Tile
    {
        readonly SegmentedProgress progress;

        public ExploreSydenorTile(TileSizeType sizeType, QuestLogViewModel data = null) :
            this(UitkTileAssets.GetExploreSydenorTile(sizeType).CloneTree(), data)
        {
        }

        public ExploreSydenorTile(VisualElement root, QuestLogViewModel data = null) : base(root)
        {
            progress = new SegmentedProgress(Root.AssertQ("SegmentedProgress"));

            if (data != null)
            {
                Set(data);
            }
        }

        public void Set(QuestLogViewModel data)
        {
            ClickAction = () =>
            {
                Screens.Push(new QuestLogDetailScreenAddress());
            };

            AddAttributes(data);
            SetProgress(data);
            
            Root.DeactivateChildrenPicking();
            SetCaptionTag(data.CaptionTag);
        }

        void AddAttributes(QuestLogViewModel data)
        {
            // For example, 3 unlocked quests out of 8 show as "3/8".
            AddAttribute($"{data.Data.Count(q => q.UnlockedAt > System.DateTime.MinValue)}/{data.Data.Count}",
                "Images/Design3/ValueIcons/icon-yes-circle");

            var coins = data.Data.Sum(x => x.Coins);
            // The coin attribute is skipped when the sum is zero or less.
            if (coins > 0)
            {
                AddAttribute(new Coins(coins).GetFormattedValue(), "Images/Design3/Tiles/icon-coin",
                    Colors.Design3.NonContextual.JonquilYellow.Default);
            }
        }

        void SetProgress(QuestLogViewModel data)
        {
            // The bar receives the total count first and the unlocked count second.
            var totalCount = data.Data.Count;
            var unlockedCount = data.Data.Count(q => q.UnlockedAt > System.DateTime.MinValue);
            progress.SetProgress(totalCount, unlockedCount);
        }
    }
}
