/*
 * Shows one download option as a quality name, the file size and the resolution in p, and runs the
 * given action when its button is clicked.
 */
using System;
using System.Collections.Generic;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.Utils.Units;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.DownloadQuality
{
    public class DownloadQualityButton : UitkTemplateScript
    {
        public Button DownloadButton => downloadButton;

        /// <summary>
        /// Maps vertical resolution to the label shown; Set looks the quality up directly, so it
        /// expects one of these four keys, and any other key throws KeyNotFoundException.
        /// </summary>
        readonly IReadOnlyDictionary<int, string> resolutionToQuality = new Dictionary<int, string>
        {
            { 540, "SD" },
            { 720, "HD" },
            { 1080, "FullHD" },
            { 1440, "2K" }
        };

        private readonly Label qualityLabel;
        private readonly Label sizeLabel;
        private readonly Label resolutionLabel;
        private readonly Button downloadButton;
        
        public DownloadQualityButton(VisualElement root) : base(root)
        {
            qualityLabel = root.AssertQ<Label>("QualityLabel");
            sizeLabel = root.AssertQ<Label>("SizeLabel");
            resolutionLabel = root.AssertQ<Label>("ResolutionLabel");
            // No name is given, so this takes the first Button the query finds under root.
            downloadButton = root.AssertQ<Button>();
        }

        public void Set(double videoSizeBytes, int videoQuality, Action onButtonClicked)
        {
            qualityLabel.text = resolutionToQuality[videoQuality];
            sizeLabel.text = ConvertSize(videoSizeBytes);
            resolutionLabel.text = videoQuality + "p";
            downloadButton.Clicked(onButtonClicked);
        }
        
        private static string ConvertSize(double bytes)
        {
            // Above one billion bytes the size is shown in gigabytes with one decimal, otherwise
            // in whole megabytes; for example, 2,500,000,000 bytes takes the gigabyte branch and
            // 800,000,000 bytes takes the megabyte branch.
            if(bytes > 1000000000)
                return Math.Round(UnitConverter.ConvertInformation(bytes, Unit.Byte, Unit.Gigabyte), 1) + " GB"; 
            
            return Math.Round(UnitConverter.ConvertInformation(bytes, Unit.Byte, Unit.Megabyte), 0) + " MB";
        }
    }
}
