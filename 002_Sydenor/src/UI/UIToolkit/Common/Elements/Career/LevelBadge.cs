/*
 * Shows a career level badge: a remote border image with the level number centred over it. The
 * Variant chooses between the high- and low-resolution border URLs. Changing the variant, the
 * level index, or the level through SetLevel runs Reload, which reassigns the image URL and
 * updates the label. The label's font size and bottom offset come from the image's resolved size.
 * They are recomputed on geometry changes only while the badge is attached to a panel. ImageLoaded
 * relays the inner image's load event.
 */
using System;
using Sydenor.Backend.Career.Model;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements.Career
{
    [UxmlElement("LevelBadge")]
    public partial class LevelBadge : VisualElement
    {
        private const string BorderPlaceholderPath = "Images/Design3/Training/icon-badge-placeholder";
        /// <summary>
        /// Static, so the placeholder texture is loaded once and shared by every badge.
        /// </summary>
        private static Texture2D borderPlaceholder = null;

        private BasicRemoteImage borderImage;
        private Label levelLabel;

        private string fullSizeBorderUrl;
        private string simplifiedBorderUrl;
        
        public event Action ImageLoaded;

        [UxmlAttribute("variant"), Header("Badge settings")]
        public BadgeVariant Variant
        {
            get => variant;
            set
            {
                // The equality guard stops assignments of an unchanged value from reloading.
                if (variant == value) return;
                variant = value;
                Reload();
            }
        }

        private int levelIndex;
        [UxmlAttribute("level-index")]
        public int LevelIndex
        {
            get => levelIndex;
            set 
            {
                if (levelIndex == value) return;
                levelIndex = value;
                Reload();
            }
        }

        /// <summary>
        /// Backing field for Variant. Its default value 0 is FullSize.
        /// </summary>
        protected BadgeVariant variant;

        public LevelBadge()
        {
            if (borderPlaceholder == null)
            {
                borderPlaceholder = Resources.Load<Texture2D>(BorderPlaceholderPath);
            }

            borderImage = new BasicRemoteImage();
            borderImage.DefaultImage = borderPlaceholder;
            borderImage.ScaleMode = BasicRemoteImage.ScalingMode.Fit;
            borderImage.style.flexGrow = 1;
            borderImage.ImageLoaded += () => ImageLoaded?.Invoke();
            Add(borderImage);

            levelLabel = new Label();
            levelLabel.AddToClassList("extra-bold20");
            levelLabel.style.position = Position.Absolute;
            levelLabel.style.right = levelLabel.style.bottom = levelLabel.style.left = levelLabel.style.top = 0f;
            levelLabel.style.unityTextAlign = TextAnchor.MiddleCenter;
            borderImage.Add(levelLabel);
            
            Reload();

            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
            RegisterCallback<AttachToPanelEvent>(OnAttachToPanel);
        }

        public void SetLevel(CareerLevelViewModel level)
        {
            // A null level clears both URLs and the image. It leaves levelIndex and the label text
            // unchanged and does not call Reload.
            if (level == null)
            {
                simplifiedBorderUrl = null;
                fullSizeBorderUrl = null;
                borderImage.Url = null;
                return;
            }
            else if(level.Level == levelIndex && simplifiedBorderUrl == level.TemplateLowResolutionUrl && fullSizeBorderUrl == level.TemplateHighResolutionUrl)
            {
                return;
            }
            else
            {
                this.simplifiedBorderUrl = level.TemplateLowResolutionUrl;
                this.fullSizeBorderUrl = level.TemplateHighResolutionUrl;
                // Writes the backing field instead of LevelIndex, so the property setter's Reload
                // does not run. Only the single Reload below runs.
                this.levelIndex = level.Level;
            }
            
            Reload();
        }

        private void Reload()
        {
            string borderUrl = variant == BadgeVariant.FullSize ? fullSizeBorderUrl : simplifiedBorderUrl;

            // Clearing the URL first means a fresh assignment happens even when the new URL equals
            // the old one.
            borderImage.Url = null;
            borderImage.Url = borderUrl;

            // levelIndex is zero-based, so index 0 displays "1".
            levelLabel.text = $"{levelIndex + 1}";
            // Indices below 69 (levels 1 to 69) get "default", and index 69 onwards (level 70 and
            // up) gets "on-color". The two classes are never both enabled.
            levelLabel.EnableInClassList("default", levelIndex < 69);
            levelLabel.EnableInClassList("on-color", levelIndex >= 69);

            SetLabelSize();
        }
        
        private void SetLabelSize()
        {
            // Uses the smaller side of the image. For a 96-pixel square, FullSize gives a font of
            // 96 / 2.4 = 40 and a bottom offset of about 2.1. Simplified gives 96 / 1.6 = 60 with
            // no offset.
            var size = Mathf.Min(borderImage.resolvedStyle.height, borderImage.resolvedStyle.width);
            
            float sizeDivider = variant == BadgeVariant.FullSize ? 2.4f : 1.6f;
            levelLabel.style.fontSize = Mathf.RoundToInt(size / sizeDivider);
            levelLabel.style.bottom = variant == BadgeVariant.FullSize ? size * 0.022f : 0;
        }

        private void GeometryChanged(GeometryChangedEvent evt)
        {
            SetLabelSize();
        }
        
        private void OnDetachFromPanel(DetachFromPanelEvent evt)
        {
            UnregisterCallback<GeometryChangedEvent>(GeometryChanged);
        }
        
        /// <summary>
        /// Geometry tracking is registered on attach and removed on detach, so a detached badge
        /// does not respond to layout changes.
        /// </summary>
        private void OnAttachToPanel(AttachToPanelEvent evt)
        {
            RegisterCallback<GeometryChangedEvent>(GeometryChanged);
        }

        public enum BadgeVariant
        {
            FullSize = 0,
            Simplified = 1
        }
    }
}
