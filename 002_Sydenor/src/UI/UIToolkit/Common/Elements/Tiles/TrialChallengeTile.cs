using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Translation;
using Sydenor.Backend.TrialChallenge;
using Sydenor.Backend.TrialChallenge.Model;
using Sydenor.UI.Challenge.Common;
using NonContextual = Sydenor.UI.Common.Consts.Colors.Design3.NonContextual;
using static Sydenor.UI.Common.Formatting.ApiBaseFormatters;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common.Elements.Parts;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements.Tiles
{
    /// <summary>
    /// Tile for the trial challenge: time status, task progress, a joined or done tag, and sunbeams
    /// once every task is complete.
    /// </summary>
    public class TrialChallengeTile : Tile
    {
        private readonly Label descriptionLabel;
        private readonly SegmentedProgress progress;
        private readonly VisualElement sunbeams;

        public TrialChallengeTile(TileSizeType sizeType, TrialChallengeViewModel data = null)
            : this(UitkTileAssets.GetTrialChallengeTile(sizeType).CloneTree(), data)
        {
        }

        public TrialChallengeTile(VisualElement root, TrialChallengeViewModel data = null) : base(root)
        {
            descriptionLabel = root.AssertQ<Label>("DescriptionLabel");
            progress = new SegmentedProgress(root.AssertQ("SegmentedProgress"));
            sunbeams = root.AssertQ<VisualElement>("Sunbeams");

            if (data != null)
                Set(data);
        }

        /// <summary>
        /// Task completion is refreshed from the manager before anything reads IsCompleted, so the
        /// tag, sunbeams and progress below all agree. This changes data.Data in place.
        /// </summary>
        public void Set(TrialChallengeViewModel data)
        {
            var trialChallengeManager = IoC.Get<ITrialChallengeManager>();
            data.Data.UpdateTaskCompletionStatus(trialChallengeManager.LoadCompletedTasks());
            descriptionLabel.text = ChallengeTimeHelper.GetTrialChallengeTimeStatusText(data.TrialExpiresIn);
            // All() is true for an empty task list, so a challenge with no tasks shows sunbeams
            // and the done tag.
            sunbeams.SetDisplay(data.Data.Tasks.All(t => t.IsCompleted));
            ClickAction = () =>
            {
                // Always opens the single trial challenge page; it does not depend on which data
                // was passed.
                ScreenSystem.Screens.Push(AddressRegistry.DetailAddress.TrialChallenge.Page);
            };
            AddTags(data);
            AddAttributes(data);
            SetProgress(data);
            Root.DeactivateChildrenPicking();
            SetCaptionTag(data.CaptionTag);
        }

        /// <summary>
        /// Exactly one state tag is added: Joined while any task is open, Done once all are
        /// complete.
        /// </summary>
        private void AddTags(TrialChallengeViewModel data)
        {
            if (!data.Data.Tasks.All(t => t.IsCompleted))
            {
                AddTag(I18n.Get("JoinedTag"), NonContextual.Eucalyptus.Default, NonContextual.DarkInkBlue.Default,
                    "Images/Design3/RouteDetail/icon-checkmark", NonContextual.DarkInkBlue.Default);
            }
            else
            {
                AddTag(I18n.Get("DoneTag"), NonContextual.JonquilYellow.Default, NonContextual.DarkInkBlue.Default,
                    "Images/Design3/RouteDetail/icon-checkmark", NonContextual.DarkInkBlue.Default);
            }
        }

        private void AddAttributes(TrialChallengeViewModel data)
        {
            var formatter = new TrialChallengeProgress(data.Data);
            AddAttribute(formatter.GetFormattedValue(), "Images/Design3/ValueIcons/icon-yes-circle");
        }

        private void SetProgress(TrialChallengeViewModel data)
        {
            var tasks = data.Data.Tasks;
            // Target is the task count and current the completed count, e.g. 5 tasks with 3 done
            // gives 3 of 5 segments.
            progress.SetProgress(tasks.Count, tasks.Count(x => x.IsCompleted));
        }
    }
}
