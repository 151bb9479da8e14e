/*
 * Turns a single value into display text and builds UI views that show it, optionally with an icon
 * and a localized caption. The constructor captures the current user's unit system and resolves a
 * localization key through I18n. Subclasses supply GetFormattedValue, which each view builder
 * calls when it creates its label. Icons are loaded from Resources by IconUrl each time a view or
 * sprite is created.
 */
namespace Sydenor.UI.Common.Formatting
{
    using Caliburn.Micro;
    using Consts;
    using Content.ContainerViews.DetailPage.Widgets;
    using Factories;
    using Sydenor.Backend.Translation;
    using Sydenor.Backend.User;
    using global::PeldaRia.UI;
    using global::PeldaRia.Utils.Units;
    using Styles;
    using TMPro;
    using Tiles.Widgets;
    using UnityEngine;

    public abstract class ApiBaseFormatter
    {
        /// <summary>
        /// Read once in the constructor, so a later change to the user's unit system does not reach
        /// an existing formatter.
        /// </summary>
        protected readonly UnitSystem UnitSystem;
        public string IconUrl { get; }
        public Color TextColor { get;  }
        public string LocalizedText { get; private set; }
        public bool ShouldShow { get; set; } = true;

        /// <summary>
        /// textColor is nullable because a Color struct cannot be a compile-time default parameter
        /// value. A null value becomes white.
        /// </summary>
        protected ApiBaseFormatter(string localazyKey, string iconUrl = null, Color? textColor = null)
        {
            UnitSystem = IoC.Get<IUserProfileManager>().GetUser().UnitSystem;
            SetLocalazyKey(localazyKey);
            IconUrl = iconUrl;
            TextColor = textColor ?? UnityEngine.Color.white;
        }

        /// <summary>
        /// A null or empty key leaves LocalizedText unchanged, which is null if no key was ever
        /// given. The method returns this so calls can be chained.
        /// </summary>
        public ApiBaseFormatter SetLocalazyKey(string localazyKey)
        {
            if (!string.IsNullOrEmpty(localazyKey))
            {
                LocalizedText = I18n.Get(localazyKey);
            }

            return this;
        }

        public abstract string GetFormattedValue();

        /// <summary>
        /// Gives no sprite when IconUrl is null. Resources.Load also gives null when nothing is
        /// found at the path.
        /// </summary>
        public virtual Sprite CreateSprite()
        {
            return IconUrl != null ? Resources.Load<Sprite>(IconUrl) : default;
        }

        /// <summary>
        /// An icon takes precedence over the caption. With an IconUrl the view shows the sprite and
        /// the value; otherwise it shows LocalizedText and the value.
        /// </summary>
        public SubtitleAttributeView CreateSubtitleAttributeView(Transform transform)
        {
            var attributeView = UIRect.Create<SubtitleAttributeView>(transform, nameof(SubtitleAttributeView));
            if (IconUrl != null)
            {
                attributeView.Set(Resources.Load<Sprite>(IconUrl), GetFormattedValue());
                return attributeView;
            }

            attributeView.Set(LocalizedText, GetFormattedValue());
            return attributeView;
        }

        /// <summary>
        /// With showIcon false the result is a plain label, and with a Left icon position it is an
        /// image label. Any other position produces a tile attribute view.
        /// </summary>
        public virtual UIRect CreateValueView(Transform transform, LabelStyle style, Color textColor, bool showIcon = true,
            float iconHeight = -1, Color iconColor = default, IconPosition iconPosition = IconPosition.Left)
        {
            if (!showIcon)
            {
                return CreateLabel(transform, style, textColor);
            }

            switch (iconPosition)
            {
                case IconPosition.Left:
                    return CreateImageLabel(transform, style, textColor, iconHeight, iconColor);
            }

            return CreateTileAttributeView(transform, style, textColor, iconHeight, iconColor);
        }

        private TileAttributeView CreateTileAttributeView(Transform transform, LabelStyle style, Color textColor,
            float iconHeight = -1, Color iconColor = default)
        {
            var valueLabel = UIRect.Create<TileAttributeView>(transform, "valueLabel");
            LabelFactory.Design3.Style(valueLabel.Label, style, textColor);
            valueLabel.Space = 8;
            valueLabel.Image.Sprite = CreateSprite();
            // Skips resizing when the sprite has zero native height, which avoids dividing by
            // zero. For example, with a 40 by 20 sprite, iconHeight 16 gives 32 by 16, and the
            // default of -1 gives half the native size, 20 by 10.
            if (valueLabel.Image.NativeSize.y != 0)
            {
                valueLabel.Image.Size = iconHeight > 0
                    ? new Vector2(valueLabel.Image.NativeSize.x * (iconHeight / valueLabel.Image.NativeSize.y), iconHeight)
                    : valueLabel.Image.NativeSize * 0.5f;
            }

            // Default Color (transparent black) is treated as "not given", so a caller cannot
            // request fully transparent black as the icon colour.
            valueLabel.Image.Color = iconColor != default ? iconColor : Colors.Design3.Icon.Active;
            valueLabel.Label.Text = GetFormattedValue();
            valueLabel.TrimWidth();
            valueLabel.NeedsLayoutChildren = true;
            valueLabel.HorizontalAlignment = HorizontalAlignment.Center;
            valueLabel.Label.OverflowMode = TextOverflowModes.Ellipsis;
            return valueLabel;
        }

        /// <summary>
        /// The default gap between icon and text is 16, against 8 in the tile view.
        /// </summary>
        public UIImageLabel CreateImageLabel(Transform transform, LabelStyle style, Color textColor, float iconHeight = -1,
            Color iconColor = default, float space = 16)
        {
            var valueLabel = LabelFactory.Design3.CreateImageLabel(transform, "valueLabel", style, textColor,
                GetFormattedValue(), CreateSprite());
            valueLabel.Space = space;
            if (valueLabel.Image.NativeSize.y != 0)
            {
                valueLabel.Image.Size = iconHeight > 0
                    ? new Vector2(valueLabel.Image.NativeSize.x * (iconHeight / valueLabel.Image.NativeSize.y), iconHeight)
                    : valueLabel.Image.NativeSize * 0.5f;
            }

            valueLabel.Image.Color = iconColor != default ? iconColor : Colors.Design3.Icon.Active;

            valueLabel.HorizontalAlignment = HorizontalAlignment.Left;
            valueLabel.Label.OverflowMode = TextOverflowModes.Ellipsis;

            // The label is trimmed last, so its size includes the icon as scaled above.
            valueLabel.TrimSize();
            return valueLabel;
        }

        private UILabel CreateLabel(Transform transform, LabelStyle style, Color textColor)
        {
            var valueLabel = LabelFactory.Design3.Create(transform, "valueLabel", style, textColor, GetFormattedValue());
            valueLabel.HorizontalAlignment = HorizontalAlignmentOptions.Left;
            valueLabel.OverflowMode = TextOverflowModes.Ellipsis;
            valueLabel.TrimSize();
            return valueLabel;
        }
    }
}
