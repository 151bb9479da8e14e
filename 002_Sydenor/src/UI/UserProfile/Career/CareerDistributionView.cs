/*
 * Draws a bar chart of how users are spread over career levels into a texture built at runtime.
 * The user's level is drawn in its level colour, with the level badge placed above it. The two Set
 * methods store data, switch between the graph and a no-data placeholder, and request layout.
 * LayoutChildren positions children and redraws the graph each time, because the texture size
 * follows the graph's size.
 */
using System.Linq;
using Sydenor.Backend.Career.Levels;
using Sydenor.Backend.Translation;
using Sydenor.UI.Career.Levels;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.UserProfile.Career {
    public class CareerDistributionView : UIView {

        private static readonly Color BaseBarColor = Colors.Workouts.White24;

        public const int ReferenceWidth = 512;
        public const int ReferenceHeight = 240;
        public const string NoDataPlaceholderUrl = "Images/Workouts/ilu-empty-state-no-data";
        
        private const int BarSpacing = 2;
        /// <summary>
        /// Minimum bar height in pixels, so levels with a zero share still show a stub.
        /// </summary>
        private const int GraphZeroLevel = 10;

        /// <summary>
        /// 1-based level whose bar is highlighted; values below 0 mean no data.
        /// </summary>
        private int userLevel = 0;
        private int userExperiencePercentile = 0;
        private Color levelColor;
        /// <summary>
        /// Starts empty, so the placeholder shows until distribution data arrives.
        /// </summary>
        private float[] levelDistribution = new float[0];

        private UILabel comparisonLabel;
        private UIRawImage graphImage;
        private UICachedRawImageView currentBadgeImage;
        private UIRawImage NoDataPlaceholderImage;
        private UILabel NoDataPlaceholderLabel;

        public void SetUserCareerData(int userLevel, CareerMainLevelData currentMainLevel, int userExperiencePercentile) {
            this.userLevel = userLevel;
            this.userExperiencePercentile = userExperiencePercentile;
            // Without a main level, the highlighted bar falls back to the plain bar colour and the
            // badge URL is null.
            levelColor = currentMainLevel != null ? currentMainLevel.GetColor() : BaseBarColor;
            currentBadgeImage.Url = currentMainLevel?.BadgeData?.Url;
            // A percentile of 0 or below selects the beginner wording.
            comparisonLabel.Text = I18n.Other.Get(userExperiencePercentile > 0 ? "careerPercentileComparison" : "careerPercentileComparisonBeginner", userExperiencePercentile);
            UpdateItemsVisibility();
            NeedsLayoutChildren = true;
        }

        public void SetStatisticalData(float[] levelDistribution) {
            // Null is stored as an empty array, which shows the placeholder.
            this.levelDistribution = levelDistribution ?? new float[0];
            UpdateItemsVisibility();
            NeedsLayoutChildren = true;
        }

        protected override void Initialize() {
            base.Initialize();
            Size = new Vector2(ReferenceWidth, ReferenceHeight);
            BackgroundColor = Colors.Design3.Background.Canvas;
            graphImage = Create<UIRawImage>(transform, "graphImage");
            graphImage.Active = false;
            currentBadgeImage = Create<UICachedRawImageView>(transform, "currentBadgeImage");
            currentBadgeImage.Size = new Vector2(34, 34);
            currentBadgeImage.Active = false;
            comparisonLabel = LabelFactory.Design3.Create(transform, "comparisonLabel", LabelStyles.Text20Bold, Colors.Workouts.Light);
            comparisonLabel.Alignment = TextAnchor.MiddleLeft;
            comparisonLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            NoDataPlaceholderImage = Create<UIRawImage>(transform, "NoDataPlaceholderImage");
            NoDataPlaceholderImage.Texture = Resources.Load<Texture2D>(NoDataPlaceholderUrl);
            NoDataPlaceholderImage.Active = false;
            NoDataPlaceholderLabel = LabelFactory.Design3.Create(transform, "NoDataPlaceholderLabel", LabelStyles.Text20Bold, Colors.Workouts.Light);
            NoDataPlaceholderLabel.Color = Colors.Workouts.Light;
            NoDataPlaceholderLabel.name = "NoDataPlaceholderLabel";
            NoDataPlaceholderLabel.Alignment = TextAnchor.MiddleCenter;
            NoDataPlaceholderLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            NoDataPlaceholderLabel.Text = I18n.Other.Get("careerDistributionGraphNoData");
            NoDataPlaceholderLabel.TrimSize();
            NoDataPlaceholderLabel.Active = false;
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();
            var centerX = Width * 0.5f;
            comparisonLabel.TrimSize(Width - 48);
            comparisonLabel.Position = new Vector2(24, 16);
            graphImage.Width = Width - 48;
            graphImage.CenterX = centerX;
            graphImage.Top = comparisonLabel.Bottom + 48;
            graphImage.Height = Height - graphImage.Top - 24;
            // The placeholder scales with the view. At the 512 by 240 reference size the image is
            // 120 square and centred at y 92, and the label is centred at y 196.
            NoDataPlaceholderImage.Size = 0.234375f * Width * Vector2.one;
            NoDataPlaceholderImage.Center = new Vector2(centerX, 0.383333f * Height);
            NoDataPlaceholderLabel.Center = new Vector2(centerX, 0.81666f * Height);
            DrawGraph();
        }

        private void DrawGraph() {
            var numBars = levelDistribution.Length;
            // With no data or no user level, any earlier texture is left as it is.
            if (numBars == 0 || userLevel < 0) {
                return;
            }

            var maxValue = levelDistribution.Max();
            var graphUiWidth = Mathf.CeilToInt(graphImage.Width);
            var graphUiHeight = Mathf.CeilToInt(graphImage.Height);

            // Scales each share against the largest and then adds the zero level. For example, a
            // 150 px graph with max 0.2 and share 0.1 gives 0.5 × 140 + 10 = 80.
            int GetBarHeight(int p) {
                return Mathf.RoundToInt((levelDistribution[p] / maxValue) * (graphUiHeight - GraphZeroLevel)) + GraphZeroLevel;
            }

            // Integer division drops leftover pixels: a 464 px graph with 10 bars gives (464 - 18)
            // / 10 = 44 px bars and a 458 px texture. A zero max would divide by zero in
            // GetBarHeight, and too many bars leave no width, so both cases stop here.
            var barWidth = (graphUiWidth - BarSpacing * (numBars - 1)) / numBars;
            if (barWidth <= 0 || maxValue == 0) {
                return;
            }

            var textureWidth = barWidth * numBars + BarSpacing * (numBars - 1);
            var rectTexture = ClearGraphTexture(textureWidth, graphUiHeight);

            for (var i = 0; i < numBars; i++) {
                var levelNum = i + 1;
                var x = (barWidth + BarSpacing) * i;
                var barHeight = GetBarHeight(i);
                var barColor = levelNum == userLevel ? levelColor : BaseBarColor;
                // Bars grow from texture row 0, which is the bottom in Unity's pixel coordinates.
                rectTexture.SetPixels32(x, 0, barWidth, barHeight, ColorArray(barWidth * barHeight, barColor));

                if (levelNum == userLevel) {
                    // calculate badge position, set it as the max of the three (left, middle, right)
                    var graphScaleFactor = graphUiWidth / (float)textureWidth;
                    currentBadgeImage.CenterX = graphImage.Left + (x + barWidth * 0.5f) * graphScaleFactor;
                    var leftBarHeight = (i > 0) ? GetBarHeight(i - 1) : 0;
                    var rightBarHeight = (i < (numBars - 1)) ? GetBarHeight(i + 1) : 0;
                    var maxBarHeight = Mathf.Max(leftBarHeight, barHeight, rightBarHeight);
                    // The badge clears the tallest of its own bar and both neighbours by 5.8, so
                    // it does not sit on a taller adjacent bar. Texture rows count as UI units
                    // here because the texture height equals the rounded-up graph height.
                    currentBadgeImage.Bottom = graphImage.Bottom - maxBarHeight - 5.8f;
                }
            }

            // Apply uploads the pixel edits so the image shows them.
            rectTexture.Apply();
        }

        /// <summary>
        /// Reuses the current texture when its size already matches and replaces it otherwise;
        /// point filtering keeps bar edges sharp when scaled. Filling with default Color32 values
        /// makes every pixel transparent.
        /// </summary>
        private Texture2D ClearGraphTexture(int width, int height) {
            if (graphImage.Texture == null || graphImage.Texture.width != width || graphImage.Texture.height != height) {
                graphImage.Texture = new Texture2D(width, height, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Point };
            }

            ((Texture2D)graphImage.Texture).SetPixels32(0, 0, width, height, new Color32[width * height]);
            return (Texture2D)graphImage.Texture;
        }

        private static Color32[] ColorArray(int size, Color32 color = new Color32()) {
            var result = new Color32[size];
            for (var i = 0; i < result.Length; i++) {
                result[i] = color;
            }
            return result;
        }


        private void UpdateItemsVisibility() {
            // Any missing piece, including a negative percentile, hides the graph, badge and
            // comparison text and shows the placeholder.
            if (levelDistribution.Length == 0 || userLevel < 0 || userExperiencePercentile < 0) {
                graphImage.Active = currentBadgeImage.Active = comparisonLabel.Active = false;
                NoDataPlaceholderLabel.Active = NoDataPlaceholderImage.Active = true;
                return;
            }
            graphImage.Active = comparisonLabel.Active = true;
            // The badge only shows when the user's level has a bar and a badge URL has been set.
            currentBadgeImage.Active = levelDistribution.Length >= userLevel && !string.IsNullOrEmpty(currentBadgeImage.Url);
            NoDataPlaceholderLabel.Active = NoDataPlaceholderImage.Active = false;
        }
    }
}
