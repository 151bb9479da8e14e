/*
 * Fills a fixed set of quality buttons from a route's video set and reports the chosen video
 * through DownloadQualityAction. Buttons start invisible, and only those filled by
 * SetQualitiesButtons are made visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Route.Detail;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.DownloadQuality
{
    public class DownloadQualityBox : UitkTemplateScript
    {
        private readonly List<DownloadQualityButton> downloadQualityButtons;
        public Action<RouteVideoSetData> DownloadQualityAction { get; set; }
        public DownloadQualityBox(VisualElement root) : base(root) {
            // One DownloadQualityButton wraps each template QualityButton element, kept in
            // template order.
            List<VisualElement> children = root.AssertQ("QualitiesInput").AssertQ("QualitiesButtonsList").Query("QualityButton").ToList();
            downloadQualityButtons = new List<DownloadQualityButton>();
            foreach (VisualElement child in children) {
                DownloadQualityButton downloadQualityButton = new DownloadQualityButton(child);
                downloadQualityButton.Root.visible = false;
                downloadQualityButtons.Add(downloadQualityButton);
            }
        }

        public void SetQualitiesButtons(RouteDetail route)
        {
            // Sorting by quality and then with optical flow first puts a flow video directly
            // before the plain video of the same quality.
            List<RouteVideoSetData> videos = route.VideoSet.OrderBy(x => x.Quality).ThenByDescending(x => x.IsOpticalFlow).ToList();
            int flowQualityToSkip = 0;
            int j = 0;
            // When a flow video exists for a quality, the plain video right after it is skipped.
            // For example, 720 flow, 720 plain and 1080 plain fill two buttons, 720 flow and then
            // 1080 plain; j counts filled buttons separately from i.
            for (int i = 0; i < videos.Count; i++)
            {
                if (videos[i].IsOpticalFlow)
                {
                    flowQualityToSkip = videos[i].Quality;
                }
                else if (flowQualityToSkip == videos[i].Quality)
                {
                    flowQualityToSkip = 0;
                    continue;
                }

                // Copied to a local so each click lambda captures its own video instead of the
                // shared loop index i.
                RouteVideoSetData newVideo = videos[i];
                downloadQualityButtons[j].Set(videos[i].SizeBytes, videos[i].Quality, () => QualityButtonClicked(newVideo));
                downloadQualityButtons[j++].Root.visible = true;
            }
        }
        
        private void QualityButtonClicked(RouteVideoSetData videoSetData)
        {
            DownloadQualityAction?.Invoke(videoSetData);
        }
    }
}
