/*
 * Base class for the tiles. It binds the common template parts (background, optional caption, tag
 * list and attribute list) and keeps one click handler on the root that forwards to the
 * replaceable ClickAction. It also offers helpers that clone the tag and attribute templates into
 * their lists; subclasses call these from their Set methods and may override the layout hooks.
 * TileSizeTypeExtensions maps swimlane presentation styles to tile sizes, and each size to a CSS
 * class and pixel dimensions.
 */
using Attribute = Sydenor.UI.UIToolkit.Common.Elements.Tiles.Parts.Attribute;
using System;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.UIToolkit.Common.Elements.Tiles.Parts;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine;
using UnityEngine.UIElements;
using PeldaRia.Utils;
using Sydenor.Backend.ContentProvider.Container;

namespace Sydenor.UI.UIToolkit.Common.Elements.Tiles
{
    public class Tile : UitkTemplateScript
    {
        private readonly VisualTreeAsset attributeAsset;
        private readonly VisualTreeAsset tagAsset;
        protected readonly VisualElement attributes;
        protected readonly VisualElement tags;
        protected readonly VisualElement background;
        protected readonly Label captionTag;

        private Action clickAction;
        /// <summary>
        /// Setting a non-null action adds the pointer-cursor class to the root; setting null
        /// removes it.
        /// </summary>
        public Action ClickAction
        {
            get => clickAction;
            set
            {
                clickAction = value;
                Root.EnableInClassList("custom-cursor--pointer", value != null);
            }
        }

        public Tile(VisualElement root) : base(root)
        {
            background = root.AssertQ("TileBackground");
            captionTag = root.Q<Label>("CaptionTag");
            tags = root.Q("TagList");
            // The first Tag and Attribute children serve as templates, and the lists are then
            // cleared so only added items remain. If an AttributeList exists, it must contain an
            // Attribute.
            tagAsset = tags?.Q("Tag")?.GetTemplate();
            tags?.Clear();
            attributes = root.Q("AttributeList");
            attributeAsset = attributes?.AssertQ("Attribute")?.GetTemplate();
            attributes?.Clear();
            // One handler is registered for the tile's lifetime and reads ClickAction at click
            // time, so later assignments take effect without registering again.
            this.Root.Clicked(() => ClickAction?.Invoke());
        }

        /// <summary>
        /// Grid layout leaves a 24 gap to the right and below, stops shrinking, and makes the root
        /// pickable and focusable.
        /// </summary>
        public virtual void SetGridMargins()
        {
            Root.style.marginRight = 24;
            Root.style.marginBottom = 24;
            Root.style.flexShrink = 0;
            Root.pickingMode = PickingMode.Position;
            Root.focusable = true;
        }

        /// <summary>
        /// Placement in a container keeps the size fixed but leaves the tile unfocusable.
        /// </summary>
        public virtual void SetForContainerPlacement()
        {
            Root.focusable = false;
            Root.style.flexShrink = 0;
        }

        /// <summary>
        /// Empty hook; RouteTile overrides it.
        /// </summary>
        public virtual void SetCollectionEditMode(bool on)
        {
        }

        /// <summary>
        /// Needs an AttributeList in the template. Each call clones the stored Attribute template
        /// and appends it, so attributes keep call order.
        /// </summary>
        protected void AddAttribute(string value, string iconPath, Color? labelColor = null)
        {
            var attributeInstance =
                new Attribute(attributeAsset.CloneTree(), value, iconPath, labelColor);
            attributes.Add(attributeInstance.Root);
        }

        /// <summary>
        /// Needs a TagList in the template. Null text gives an icon-only tag, as RouteTile's
        /// official and private tags use.
        /// </summary>
        protected void AddTag(string text, Color? backgroundColor = null, Color? textColor = null,
            string iconPath = null, Color? iconColor = null)
        {
            var tagInstance = new TileTag(tagAsset.CloneTree(), 
                text, backgroundColor, textColor,iconPath, iconColor);
            tags.Add(tagInstance.Root);
        }

        protected void SetCaptionTag(string text)
        {
            // A template without a CaptionTag ignores the call.
            captionTag?.SetTextOrHide(text);
        }
    }

    public static class TileSizeTypeExtensions
    {
        /// <summary>
        /// Both square swimlane styles map to Square, and unknown styles fall back to Small.
        /// </summary>
        public static TileSizeType FromSwimlaneType(this SwimLanePresentationStyle swimlaneStyle)
        {
            return swimlaneStyle switch
            {
                SwimLanePresentationStyle.Large=> TileSizeType.Large,
                SwimLanePresentationStyle.Small=> TileSizeType.Small,
                SwimLanePresentationStyle.SmallSquare=> TileSizeType.Square,
                SwimLanePresentationStyle.MediumSquare=> TileSizeType.Square,
                _ => TileSizeType.Small
            };
        }

        /// <summary>
        /// Unlike FromSwimlaneType, these size lookups throw for any value outside the three sizes.
        /// </summary>
        public static string GetClassName(this TileSizeType sizeType)
        {
            return sizeType switch
            {
                TileSizeType.Small => "tile--small",
                TileSizeType.Large => "tile--large",
                TileSizeType.Square => "tile--square",
                _ => throw new ArgumentOutOfRangeException(nameof(sizeType), sizeType, null)
            };
        }
        
        public static float GetWidth(this TileSizeType sizeType)
        {
            return sizeType switch
            {
                TileSizeType.Small => 408,
                TileSizeType.Large => 840,
                TileSizeType.Square => 264,
                _ => throw new ArgumentOutOfRangeException(nameof(sizeType), sizeType, null)
            };
        }
        
        public static float GetHeight(this TileSizeType sizeType)
        {
            return sizeType switch
            {
                TileSizeType.Small => 556,
                TileSizeType.Large => 480,
                TileSizeType.Square => 264,
                _ => throw new ArgumentOutOfRangeException(nameof(sizeType), sizeType, null)
            };
        }

        /// <summary>
        /// E.g. Small gives (408, 556) and Square gives (264, 264).
        /// </summary>
        public static Vector2 GetSize(this TileSizeType sizeType)
        {
            return new Vector2(sizeType.GetWidth(), sizeType.GetHeight());
        }
    }
}
