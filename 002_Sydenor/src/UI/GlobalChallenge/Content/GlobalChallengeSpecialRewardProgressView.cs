/*
 * Draws a rounded strip of stage badge icons followed by a "completed / total" count. Stages whose
 * index is in the completed list are shown at full opacity with a small check mark, and the others
 * are dimmed. Set rebuilds the icons and label text for new data, and SetPreferredSize derives the
 * width from the icon count and label width, so Set has to run first. LayoutChildren then places
 * the icons left to right and the label at the right edge.
 */
using System.Collections.Generic;
using Sydenor.Backend.GlobalChallenge.Model;
using Sydenor.Backend.Utils;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.GlobalChallenge.Content
{
    public class GlobalChallengeSpecialRewardProgressView : UIView
    {
        private UILabel progressLabel; 
        private readonly List<UICachedRawImageView> stageIcons = new();
        private readonly List<UIImage> stageCompletedIcons = new();

        private const int StageIconSize = 56;
        private const int StageCompletedIconSize = 24;
        private const int PreferredHeight = 104;

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.Design3.Background.Canvas;
            progressLabel = LabelFactory.Design3.Create(transform, nameof(progressLabel), LabelStyles.Text28Bold, Colors.Design3.Text.Muted);
            progressLabel.RichText = true;
            progressLabel.Alignment = TextAnchor.MiddleCenter;
            // The label has a fixed 66x34 size with no wrapping, and SetPreferredSize counts this
            // width.
            progressLabel.Size = new Vector2(66, 34);
            progressLabel.EnableWordWrapping = false;
        }

        public void Set(List<GlobalChallengeStageData> stages, List<int> completedStageIndexes)
        {
            ClearIcons();
            for (var i = 0; i < stages.Count; i++)
            {
                var stageIcon = UIRect.Create<UICachedRawImageView>(transform, $"stageIcon{i}");
                stageIcon.Size = new Vector2(StageIconSize, StageIconSize);
                // Uncompleted stages are dimmed to 0.24 alpha. The icon also starts with a clear
                // colour and turns white only once its image has loaded.
                stageIcon.Alpha = 0.24f;
                stageIcon.Color = Colors.Clear;
                stageIcon.Loaded += () => stageIcon.Color = Colors.White;
                stageIcon.Url = stages[i].BadgeUrl;
                stageIcons.Add(stageIcon);
                
                var stageCompletedIcon = UIRect.Create<UIImage>(transform, $"stageCompletedIcon{i}");
                stageCompletedIcon.Sprite = Resources.Load<Sprite>("Images/Design3/GlobalChallenge/Icons/icon-yes-bold");
                stageCompletedIcon.Size = new Vector2(StageCompletedIconSize, StageCompletedIconSize);
                stageCompletedIcon.Color = Colors.Design3.NonContextual.JonquilYellow.Default;
                stageCompletedIcon.Hidden = true;
                stageCompletedIcons.Add(stageCompletedIcon);

                // Completion is matched by position in stages. The label below counts the list's
                // length rather than the icons that matched.
                if (completedStageIndexes.Contains(i))
                {
                    stageIcon.Alpha = 1;
                    stageCompletedIcon.Active = true;
                }
            }

            var progressColor = Colors.Design3.NonContextual.JonquilYellow.Default.ToHexRGB();
            // Rich text colours the completed count yellow, giving text such as "2 / 5".
            progressLabel.Text = $"<color=#{progressColor}>{completedStageIndexes.Count}</color> / {stages.Count}";
            NeedsLayoutChildren = true;
        }

        private void ClearIcons()
        {
            // Indexes both lists by stageIcons.Count. This holds because Set always adds to the
            // two lists in pairs.
            for (var i = 0; i < stageIcons.Count; i++)
            {
                Destroy(stageIcons[i].gameObject);
                Destroy(stageCompletedIcons[i].gameObject);
            }
            
            stageIcons.Clear();
            stageCompletedIcons.Clear();
        }

        public void SetPreferredSize()
        {
            // The width is 40 + 56 per icon + 8 between icons + 40 + label width + 40. With 3
            // stages and a 66-wide label: 40+168+16+40+66+40 = 370.
            var preferredContentWidth = 40 + StageIconSize * stageIcons.Count
                                        + 8 * (stageIcons.Count - 1) +
                                        40 + progressLabel.Width + 40f;
            Size = new Vector2(preferredContentWidth, PreferredHeight);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // A radius of half the shorter side gives fully rounded ends.
            CornerRadius = Vector4.one * (Mathf.Min(Width, Height) / 2);
            for (var i = 0; i < stageIcons.Count; i++)
            {
                // Icons step 64 units apart (56 plus an 8 gap), starting 40 in. Icon 2, for
                // example, starts at 168.
                stageIcons[i].Left = 40 + StageIconSize * i + 8 * i;
                stageIcons[i].CenterY = Height / 2;

                // The check mark sits 32 units into its icon (half of 56 plus 4), aligned with the
                // icon's top edge.
                stageCompletedIcons[i].Left = stageIcons[i].Left + StageIconSize / 2 + 4;
                stageCompletedIcons[i].Top = stageIcons[i].Top;
            }

            progressLabel.Right = Width - 40f;
            progressLabel.CenterY = Height / 2;
        }
    }
}
