/*
 * Screen where the user picks one of a route's video versions by quality. Initialize builds the
 * title, two info labels and an empty horizontal row, and LayoutChildren stacks them vertically.
 * SetRoute fills the row with one button per video version, labelled with size, resolution and an
 * abbreviation. Clicking a button raises VideoQualityChosen with that video and closes the screen.
 * SetupNavigation runs after Initialize and again after SetRoute, so controller or keyboard
 * navigation covers the new buttons.
 */
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace Sydenor.UI.Sys.Video.VideoQualityScreen
{
    public class VideoQualityScreen : BaseScreen
    {
        private TitleViewBase title;
        private UINavigation navigation;

        private UIRect rowContainer;
        private HorizontalLayoutGroup row;
        private UILabel selectVideoQualityInfoText;
        private UILabel streamingInfoText;

        /// <summary>
        /// Holds the buttons in creation order; SetupNavigation links them left to right in this
        /// order.
        /// </summary>
        private readonly List<VideoQualityButtonView> buttonList = new();

        /// <summary>
        /// Maps a video's quality value (540, 720, 1080, 1440) to the badge text and badge font
        /// size shown on its button. FullHD uses 25 because the text is longer; qualities not
        /// listed get an empty badge at size 30.
        /// </summary>
        private readonly IReadOnlyDictionary<int, (string Abbreviation, int AbbreviationFontSize)> quality =
            new Dictionary<int, (string Abbreviation, int AbbreviationFontSize)>
            {
                {540, ("SD", 30)},
                {720, ("HD", 30)},
                {1080, ("FullHD", 25)},
                {1440, ("2K", 30)}
            };

        /// <summary>
        /// Invoked with the chosen video set entry just before the screen closes; nothing is raised
        /// if the screen is closed another way.
        /// </summary>
        public Action<RouteVideoSetData> VideoQualityChosen;

        protected override void Initialize()
        {
            base.Initialize();

            CreateBackgroundImage();

            // The title's close button both closes the screen and acts as the hub of the
            // navigation graph.
            title =  Create<TitleViewDesktop>(transform, null);
            title.CloseButtonAction = Close;
            title.SetTitle(I18n.Dashboard.Get("VideoQualityScreenTitle"));

            selectVideoQualityInfoText = LabelFactory.Create(transform, I18n.Dashboard.Get("videoDownloadInformationLabel"), 16);
            selectVideoQualityInfoText.name = nameof(selectVideoQualityInfoText);
            selectVideoQualityInfoText.TrimSize(600);

            streamingInfoText = LabelFactory.Create(transform, I18n.Dashboard.Get("VideoStreamingInformationLabel"), 16);
            streamingInfoText.name = nameof(streamingInfoText);
            streamingInfoText.TrimSize(600);

            CloseOnEscape = true;

            rowContainer = Create<UIRect>(transform);
            // Switching off child control and force-expand lets each button keep its own size. The
            // group only spaces buttons 60 units apart and centres them as a row.
            row = rowContainer.AddComponent<HorizontalLayoutGroup>();
            row.childControlHeight = false;
            row.childControlWidth = false;
            row.childForceExpandHeight = false;
            row.childForceExpandWidth = false;
            row.spacing = 60;
            row.childAlignment = UnityEngine.TextAnchor.MiddleCenter;

            navigation = this.AddComponent<UINavigation>();
            // buttonList is still empty here, so this first pass links only the close button;
            // SetRoute runs it again after adding buttons.
            SetupNavigation();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            title.Width = Width;
            title.Layout(0.5f, 0, 0.5f, 0, 0, 0, 0, 0);

            selectVideoQualityInfoText.Layout(0.5f, 0, 0.5f, 0, 0, 114, 0, 0);

            // Stacks the streaming note 24 units below the download info text and aligns it left
            // with that text, so it follows that text's height.
            streamingInfoText.Top = selectVideoQualityInfoText.Bottom + 24;
            streamingInfoText.Left = selectVideoQualityInfoText.Left;

            rowContainer.Width = Width;
            rowContainer.Height = 130;
            // The 130-unit row sits 54 units under the streaming note and spans the full screen
            // width so the layout group can centre the buttons.
            rowContainer.Top = streamingInfoText.Bottom + 54;
        }

        public void SetRoute(RouteDetail route)
        {
            // Sorted by quality ascending, and within one quality the optical-flow version comes
            // first, which the skip logic below depends on.
            var currentButton = route.VideoSet.OrderBy(x => x.Quality).ThenByDescending(x => x.IsOpticalFlow).ToList();

            // Holds the quality of the last optical-flow video seen, or 0 when no pairing is open.
            var opticalFlow = 0;

            foreach (var video in currentButton)
            {
                // An optical-flow video always gets a button and records its quality. The plain
                // video of the same quality sorts directly after it and is then skipped, which
                // also resets the marker. For example, 720 optical-flow, 720 plain and 1080 plain
                // give two buttons: 720 optical-flow and 1080.
                if (video.IsOpticalFlow)
                {
                    opticalFlow = video.Quality;
                }
                else if (opticalFlow == video.Quality)
                {
                    opticalFlow = 0;
                    continue;
                }

                var button = Create<VideoQualityButtonView>(row.transform);
                // Numbering from the list count before the add gives VideoQualityButton0,
                // VideoQualityButton1 and so on.
                button.Button.name = "VideoQualityButton" + buttonList.Count;
                button.SetButtonLabel(ConvertSize(video.SizeBytes));

                string abbreviation = string.Empty;
                int abbreviationFontSize = 30;

                // Qualities missing from the map keep the empty badge and the default size 30.
                if (quality.ContainsKey(video.Quality))
                {
                    (abbreviation, abbreviationFontSize) = quality[video.Quality];
                }

                button.Abbreviation = abbreviation;
                button.AbbreviationFontSize = abbreviationFontSize;

                // The resolution label is the bare number with "p", such as 720p.
                button.SetQuality(video.Quality + "p");
                button.ButtonClickAction = () =>
                {
                    // The lambda captures this loop's video, so each button reports its own entry.
                    VideoQualityChosen?.Invoke(video);
                    Close();
                };

                buttonList.Add(button);
            }

            // Rebuilding navigation here brings the new buttons into the focus graph.
            SetupNavigation();
        }

        private void SetupNavigation()
        {
            // With the navigation component disabled the graph isn't touched at all, not even
            // cleared.
            if (!navigation.enabled)
            {
                return;
            }

            // Clearing first makes rebuilding safe to repeat; each call links every button in
            // buttonList again from scratch.
            navigation.Clear();

            var closeButtonNavNode = navigation.Add(title.CloseButton.ButtonComponent);
            var previousNode = closeButtonNavNode;
            foreach (var button in buttonList)
            {
                var buttonNavNode = navigation.Add(button.Button.ButtonComponent);
                // Up and down from any button return to the close button, while left and right
                // walk the row. The close button's Right goes to the first button, because
                // previousNode is still the close node on the first pass.
                buttonNavNode.Up(closeButtonNavNode).Down(closeButtonNavNode).Left(previousNode);
                previousNode.Right(buttonNavNode);
                previousNode = buttonNavNode;
            }

            if (buttonList.Count > 0)
            {
                // The row wraps around: right from the last button returns to close, and left, up
                // or down from close reach the last button. Example with buttons A and B: close
                // goes right to A, A to B, B back to close.
                previousNode.Right(closeButtonNavNode);
                closeButtonNavNode.Left(previousNode).Down(previousNode).Up(previousNode);
            }

            // Focus starts on the last button, which is the highest quality given the sort, or on
            // the close button when there are no buttons.
            navigation.Default = previousNode;
            navigation.UpdateTopology();
        }

        /// <summary>
        /// Sizes above 1,000,000,000 bytes are shown in gigabytes with one decimal. Anything up to
        /// and including that value is shown in whole megabytes, so exactly 1,000,000,000 bytes
        /// takes the megabyte branch.
        /// </summary>
        private static string ConvertSize(double bytes)
        {
            if (bytes > 1000000000)
            {
                return Math.Round(bytes.ConvertInformation(global::PeldaRia.Utils.Units.Unit.Byte, global::PeldaRia.Utils.Units.Unit.Gigabyte), 1) + " GB";
            }

            return Math.Round(bytes.ConvertInformation(global::PeldaRia.Utils.Units.Unit.Byte, global::PeldaRia.Utils.Units.Unit.Megabyte), 0) + " MB";
        }
    }
}
