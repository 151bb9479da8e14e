/*
 * Builds a vertical career timeline with one row per main level; sublevel rows appear only under
 * an unfolded main level. SetTimelineData clears previous views and state. It then derives
 * completed, current and in-progress flags for every level from the manager's current level index,
 * creates the main-level rows, and unfolds the main levels holding the current or next sublevel.
 * Clicking a completed, non-current main level toggles it: folding destroys its sublevel views and
 * unfolding recreates them. Each fold or unfold raises ItemsChanged, so an owner can re-measure
 * with GetPreferredHeight. LayoutChildren stacks rows top to bottom, indents sublevels by 120 and
 * aligns every experience column to the leftmost preferred right edge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.Levels;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.UserProfile.Career.Timeline
{
    public class CareerTimelineView : UIView
    {
        /// <summary>
        /// Raised after every fold and unfold, including those triggered inside SetTimelineData.
        /// </summary>
        public Action ItemsChanged { get; set; }

        /// <summary>
        /// Order matters: old views are destroyed before levels are refilled, and main-level views
        /// must exist before UnfoldLevel calls SetUnfolded on them.
        /// </summary>
        public void SetTimelineData(CareerManager careerManager)
        {
            ClearLevels();

            PrepareData(careerManager);

            CreateMainLevelViews();

            for (var i = 0; i < levels.Count; i++)
            {
                var level = levels[i];
                // A main level's flags are the OR of its sublevels', so at most two main levels
                // unfold here. That happens when the current sublevel is the last of its main
                // level and the in-progress one opens the next.
                if (level.IsCurrent || level.IsInProgress)
                {
                    UnfoldLevel(i);
                }
            }

            NeedsLayoutChildren = true;
        }

        public void SetPreferredHeight()
        {
            Height = GetPreferredHeight();
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Sums main-row heights, plus sublevel heights only for unfolded main levels; a main level
        /// without a view is skipped together with its sublevels.
        /// </summary>
        public float GetPreferredHeight()
        {
            var height = 0f;
            foreach (var level in levels)
            {
                if (level.View == null) continue;

                height += level.View.Height;

                if (!level.View.IsUnfolded) continue;

                foreach (var sublevel in level.Sublevels)
                {
                    if (sublevel.View != null)
                    {
                        height += sublevel.View.Height;
                    }
                }
            }

            return height;
        }

        #region Data

        private readonly List<MainLevel> levels = new List<MainLevel>();

        private class MainLevel : BaseLevel
        {
            public CareerMainLevelData Data;
            public CareerTimelineMainLevelView View;
            public readonly List<Sublevel> Sublevels = new List<Sublevel>();
            public bool IsNextLevel;
            /// <summary>
            /// A main level's experience is its first sublevel's threshold, or 0 when it has none.
            /// </summary>
            public int Experience => Sublevels.Count > 0 ? Sublevels[0].Data.Experience : 0;
        }

        private class Sublevel : BaseLevel
        {
            public CareerLevelData Data;
            public CareerTimelineSublevelView View;
        }
        
        private class BaseLevel
        {
            public bool IsCompleted;
            public bool IsCurrent;
            public bool IsInProgress;
            public CareerLevelCompletionData CompletionData;
        }

        /// <summary>
        /// Sublevels are numbered with one running index across all main levels and compared with
        /// currentLevelIndex. Example: main levels with 3 and 2 sublevels and a current index of 3.
        /// Indexes 0–3 are completed, 3 is current and 4 is in progress, so the second main level
        /// is current and in progress, and a third would be the next level.
        /// </summary>
        private void PrepareData(CareerManager careerManager)
        {
            careerManager.GetCurrentLevel(out var currentLevelIndex);
            // With no current level, levels stays empty after ClearLevels and the timeline shows
            // nothing.
            if (currentLevelIndex == -1) return;

            var mainLevels = careerManager.GetMainLevels()?.ToList();
            if (mainLevels == null) return;

            var levelIndex = 0;
            for (var i = 0; i < mainLevels.Count; i++)
            {
                var mainLevel = new MainLevel();

                var mainLevelData = mainLevels[i];
                mainLevel.Data = mainLevelData;
                mainLevel.CompletionData = careerManager.GetLevelHistory(mainLevelData.Id);

                levels.Add(mainLevel);

                for (var j = 0; j < mainLevel.Data.Sublevels.Count; j++)
                {
                    var sublevel = new Sublevel();

                    var sublevelData = mainLevel.Data.Sublevels[j];
                    sublevel.Data = sublevelData;
                    sublevel.CompletionData = careerManager.GetLevelHistory(sublevelData.Id);

                    // The current sublevel counts as completed as well.
                    sublevel.IsCompleted = levelIndex <= currentLevelIndex;
                    sublevel.IsCurrent = levelIndex == currentLevelIndex;
                    sublevel.IsInProgress = levelIndex == currentLevelIndex + 1;

                    mainLevel.Sublevels.Add(sublevel);

                    ++levelIndex;
                }
            }

            for (var i = 0; i < levels.Count; i++)
            {
                var mainLevel = levels[i];
                var mainLevelPrevious = i > 0 ? levels[i - 1] : null;

                // Starts completed and is reset by any incomplete sublevel, so a main level with
                // no sublevels counts as completed.
                mainLevel.IsCompleted = true;
                mainLevel.IsCurrent = false;
                mainLevel.IsInProgress = false;
                mainLevel.IsNextLevel = false;

                for (var j = 0; j < mainLevel.Sublevels.Count; j++)
                {
                    var sublevel = mainLevel.Sublevels[j];

                    if (!sublevel.IsCompleted)
                    {
                        mainLevel.IsCompleted = false;
                    }

                    if (sublevel.IsCurrent)
                    {
                        mainLevel.IsCurrent = true;
                    }

                    if (sublevel.IsInProgress)
                    {
                        mainLevel.IsInProgress = true;
                    }
                }

                // Marks the main level that follows the one holding the in-progress sublevel.
                if (mainLevelPrevious is {IsInProgress: true})
                {
                    mainLevel.IsNextLevel = true;
                }
            }
        }

        #endregion

        #region Views

        private void CreateMainLevelViews()
        {
            for (var i = 0; i < levels.Count; i++)
            {
                var level = levels[i];
                var view = GetMainLevelView();
                SetMainLevelView(view, i);
                level.View = view;
            }
        }

        /// <summary>
        /// Every row but the first hides its top separator. A completed level with a successor
        /// shows the experience range up to the next level's threshold, and a date range when both
        /// have a ReachedAt. Otherwise only its own experience is shown.
        /// </summary>
        private void SetMainLevelView(CareerTimelineMainLevelView view, int index)
        {
            var mainLevelData = levels[index];
            var mainLevelDataNext = index < levels.Count - 1 ? levels[index + 1] : null;

            view.TopSeparatorHidden = index != 0;

            view.SetState(mainLevelData.IsCompleted, mainLevelData.IsCurrent, mainLevelData.IsInProgress,
                mainLevelData.IsNextLevel);
            view.SetLevelIcon(mainLevelData.Data.BadgeData.Url);
            view.SetLevelName(mainLevelData.Data.Title);

            if (mainLevelData.IsCompleted && mainLevelDataNext != null)
            {
                view.SetExperience(mainLevelData.Experience, mainLevelDataNext.Experience);

                if (mainLevelData.CompletionData?.ReachedAt != null &&
                    mainLevelDataNext.CompletionData?.ReachedAt != null)
                {
                    view.SetDate(mainLevelData.CompletionData.ReachedAt.Value,
                        mainLevelDataNext.CompletionData.ReachedAt.Value);
                }
            }
            else
            {
                view.SetExperience(mainLevelData.Experience);
            }

            // A main level whose last sublevel is current is both completed and current, so it is
            // not clickable; it stays unfolded from SetTimelineData.
            var isClickable = mainLevelData.IsCompleted && !mainLevelData.IsCurrent;

            if (isClickable)
            {
                // Clearing listeners first keeps a single toggle handler per view; the handler
                // captures both the view and its index.
                view.OnClick.RemoveAllListeners();
                view.OnClick.AddListener(() =>
                {
                    if (view.IsUnfolded)
                    {
                        FoldLevel(index);
                    }
                    else
                    {
                        UnfoldLevel(index);
                    }
                });
            }

            view.HasMouseOverPointer = isClickable;
        }

        private void CreateSublevelViews(MainLevel mainLevel)
        {
            for (var i = 0; i < mainLevel.Sublevels.Count; i++)
            {
                var level = mainLevel.Sublevels[i];
                var view = GetSublevelView();
                SetSublevelView(view, level, i);
                level.View = view;
            }
        }

        /// <summary>
        /// Sublevel rows use the same separator rule as main rows, and history fields are shown
        /// only when completion data exists.
        /// </summary>
        private void SetSublevelView(CareerTimelineSublevelView view, Sublevel sublevel, int index)
        {
            view.TopSeparatorHidden = index != 0;

            view.SetState(sublevel.IsCompleted, sublevel.IsCurrent, sublevel.IsInProgress);
            view.SetLevelIcon(sublevel.Data.BadgeData.Url);
            view.SetExperience(sublevel.Data.Experience);

            if (sublevel.CompletionData != null)
            {
                // Days are truncated toward zero, so a duration of 2.9 days shows as 2.
                var days = (int) sublevel.CompletionData.Duration.TotalDays;
                view.SetDaysToComplete(days);
                if (sublevel.CompletionData.ReachedAt.HasValue)
                    view.SetGainedDate(sublevel.CompletionData.ReachedAt.Value);
            }
        }

        private CareerTimelineMainLevelView GetMainLevelView()
        {
            return Create<CareerTimelineMainLevelView>(transform);
        }

        private CareerTimelineSublevelView GetSublevelView()
        {
            return Create<CareerTimelineSublevelView>(transform);
        }

        #endregion

        #region Level History

        /// <summary>
        /// Destroys every main and sublevel view GameObject and resets its fields before the list
        /// is emptied.
        /// </summary>
        private void ClearLevels()
        {
            foreach (var level in levels)
            {
                ClearMainLevel(level);
            }

            levels.Clear();
        }

        private void ClearMainLevel(MainLevel level)
        {
            if (level.View != null)
            {
                Destroy(level.View.gameObject);
                level.View = null;
            }

            level.Data = null;
            level.IsCompleted = false;
            level.IsCurrent = false;
            level.IsInProgress = false;
            level.IsNextLevel = false;
            ClearSublevels(level);
        }

        private void ClearSublevels(MainLevel mainLevel)
        {
            foreach (var level in mainLevel.Sublevels)
            {
                ClearSublevel(level);
            }

            mainLevel.Sublevels.Clear();
        }

        private void ClearSublevel(Sublevel level)
        {
            if (level.View != null)
            {
                Destroy(level.View.gameObject);
                level.View = null;
            }

            level.Data = null;
            level.IsCompleted = false;
            level.IsCurrent = false;
            level.IsInProgress = false;
        }

        /// <summary>
        /// Only the views are removed; sublevel data and flags stay so the level can be unfolded
        /// again.
        /// </summary>
        private void DestroySublevelViews(MainLevel mainLevel)
        {
            foreach (var level in mainLevel.Sublevels.Where(l => l.View != null))
            {
                Destroy(level.View.gameObject);
                level.View = null;
            }
        }

        /// <summary>
        /// Existing sublevel views are destroyed first, so unfolding an already open level rebuilds
        /// its rows without duplicating them.
        /// </summary>
        private void UnfoldLevel(int index)
        {
            if (index >= levels.Count) return;

            var level = levels[index];

            level.View.SetUnfolded(true);

            DestroySublevelViews(level);

            CreateSublevelViews(level);

            NeedsLayoutChildren = true;

            ItemsChanged?.Invoke();
        }

        /// <summary>
        /// Folding keeps the main row and its data and removes only the sublevel rows beneath it.
        /// </summary>
        private void FoldLevel(int index)
        {
            if (index >= levels.Count) return;

            var level = levels[index];

            level.View.SetUnfolded(false);

            DestroySublevelViews(level);

            NeedsLayoutChildren = true;

            ItemsChanged?.Invoke();
        }

        #endregion

        #region Layout

        /// <summary>
        /// Each view's Bottom becomes the next row's top, so rows follow one another with no gaps;
        /// sublevel rows start 120 in and are 120 narrower.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            var top = 0f;

            // Layout level items
            foreach (var level in levels)
            {
                var view = level.View;
                if (view == null) continue;

                view.Width = Width;
                view.Position = new Vector2(0, top);
                top = view.Bottom;

                if (!view.IsUnfolded) continue;

                foreach (var sublevel in level.Sublevels)
                {
                    var sublevelView = sublevel.View;
                    if (sublevelView == null) continue;

                    sublevelView.Width = Width - 120f;
                    sublevelView.Position = new Vector2(120, top);
                    top = sublevelView.Bottom;
                }
            }

            // Layout level experience position in the same position
            var right =  GetMainLevelExperienceViewRigth();
            // Applied to every main row, so all experience views end at the same x whatever their
            // content width.
            foreach (var level in levels)
            {
                level.View?.SetExperienceViewRight(right);
            }
        }

        /// <summary>
        /// Returns minimal preferred right value between view's all levels.
        /// </summary>
        private float GetMainLevelExperienceViewRigth()
        {
            // Starts at float.MaxValue, which is returned only when no main level has a view, and
            // then no row receives it.
            var xRight = float.MaxValue;
            foreach (var level in levels)
            {
                if (level.View != null)
                {
                    xRight = Mathf.Min(level.View.GetPreferredExperienceViewRight(), xRight);
                }
            }

            return xRight;
        }

        #endregion

        #region Navigation

        /// <summary>
        /// Buttons are returned in display order: each main row followed by the buttons of its
        /// sublevels that currently have views.
        /// </summary>
        public List<Button> GetNavigationButtons()
        {
            var buttons = new List<Button>();
            foreach (var level in levels)
            {
                buttons.Add(level.View.ButtonComponent);
                if (level.Sublevels.Count > 0)
                    buttons.AddRange(level.Sublevels
                        .Where(l => l.View != null)
                        .Select(l => l.View.ButtonComponent));
            }

            return buttons;
        }

        #endregion
    }
}
