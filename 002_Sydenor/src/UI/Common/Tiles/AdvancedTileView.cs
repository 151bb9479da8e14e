/*
 * Extends the base tile with an optional title, subtitle, partner logo, a row of formatted
 * attributes, right-aligned wrapping tags and, on large tiles only, a caption tag. Subclasses fill
 * in content through SetTitle, SetSubtitle, SetPartnerLogo, AddTag and AddAttribute, which create
 * child views lazily or append them to the tags and attributes lists without positioning them.
 * Positions are computed later in LayoutChildren, which runs the base background layout and then
 * places title, subtitle, tags, attributes and caption tag in that order, so the subtitle can read
 * the title's final Top. Sizes and insets switch on the LargeTile and MediumTile width bands from
 * the base class.
 */
using Sydenor.Backend.Content.Model;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Formatting;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Tiles.Widgets;
using PeldaRia.UI;
using PeldaRia.Utils;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Sydenor.UI.Common.Tiles
{
    public abstract class AdvancedTileView : BaseTileView
    {
        /// <summary>
        /// Distance of the caption tag from the top and left edges; the Width - 56 cap in
        /// LayoutCaptionTagIfLarge is twice this, so the same gap is kept on the right.
        /// </summary>
        private const float CaptionTagInset = 28;

        /// <summary>
        /// TagInset is the gap from the container's top and right edges to the first tag of each
        /// row; TagSpace separates tags horizontally and rows vertically.
        /// </summary>
        private const float TagInset = 12;
        private const float TagSpace = 4;

        private const float PartnerLogoTitleInset = 18;
        private const float AttributeSpace = 20;
        
        protected UILabel titleLabel;
        protected UILabel subtitleLabel;
        protected TileCaptionTagView captionTag;
        private UIRect tagContainer;
        /// <summary>
        /// Attribute and tag views owned by this tile; the Clear methods destroy their GameObjects
        /// before emptying the lists, so the lists and the scene stay in step.
        /// </summary>
        protected readonly List<UIRect> attributes = new List<UIRect>();
        protected readonly List<TileTagView> tags = new List<TileTagView>();
        
        protected UICachedRawImageView partnerLogo;

        /// <summary>
        /// Start point of the first attribute: x is its Left, and its Bottom is set to Height minus
        /// y, e.g. Left 48 and Bottom Height - 88 on a large tile.
        /// </summary>
        protected Vector2 AttributeLeftBottomInset
        {
            get
            {
                if (LargeTile) return new Vector2(48, 88);
                if (MediumTile) return new Vector2(24, 69);
                return new Vector2(16, 52);
            }
        }

        /// <summary>
        /// Cap applied to the title height after trimming, so long titles are cut to at most 144,
        /// 80 or 60 rather than growing further.
        /// </summary>
        protected float TitleMaxHeight => LargeTile ? 144 : MediumTile ? 80 : 60;
        
        protected virtual LabelStyle TitleFontStyle => LargeTile 
            ? LabelStyles.Display48 
            : MediumTile 
                ? LabelStyles.Display40 
                : LabelStyles.Display28;
        
        /// <summary>
        /// Width available to title and subtitle, the tile width minus the left inset twice, e.g. a
        /// 400-wide medium tile gives 400 - 48 = 352.
        /// </summary>
        protected virtual float TitleTrimSize => Width - (LargeTile ? 96 : MediumTile ? 48 : 32);
        
        /// <summary>
        /// x is the title's Left; the title's Bottom is set to Height minus y.
        /// </summary>
        protected Vector2 TitleInset => LargeTile 
            ? new Vector2(48, 196) 
            : MediumTile 
                ? new Vector2(24, 160) 
                : new Vector2(16, 100);
        
        private float PartnerLogoHeight => LargeTile ? 40 : 32;
        
        protected LabelStyle SubtitleFontStyle => LargeTile
            ? LabelStyles.Text24Bold
            : LabelStyles.Text20Bold;
        
        protected float SubtitleTitleMargin => 24;

        /// <summary>
        /// Optional predicate checked on every layout; when it returns true the whole tag
        /// container, caption tag included, is hidden. A null value leaves tags visible.
        /// </summary>
        public Func<bool> SuppressTags { get; set; }

        /// <summary>
        /// The caption tag is a child of the tag container, so hiding the container in LayoutTags
        /// hides the caption tag as well.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            tagContainer = Create<UIRect>(transform, "tagContainer");
            captionTag = Create<TileCaptionTagView>(tagContainer.transform, "captionTag");
            captionTag.Active = false;
        }

        /// <summary>
        /// Creates the title on first use, so tiles that never set one carry no label and the
        /// layout methods skip it; the flag asks for a re-measure on the next layout pass.
        /// </summary>
        protected void SetTitle(string text)
        {
            if (titleLabel == null)
            {
                CreateTitleLabel();
            }
            titleLabel.Text = text;
            titleLabel.NeedsLayoutChildren = true;
        }

        protected void SetSubtitle(string text)
        {
            if (subtitleLabel == null)
            {
                CreateSubtitleLabel();
            }
            subtitleLabel.Text = text;
            subtitleLabel.NeedsLayoutChildren = true;
        }

        private void CreateTitleLabel()
        {
            titleLabel = LabelFactory.Design3.Create(transform, "titleLabel", TitleFontStyle, Colors.Design3.Text.Default);
            titleLabel.Alignment = TextAnchor.LowerLeft;
            titleLabel.OverflowMode = TextOverflowModes.Ellipsis;
        }

        private void CreateSubtitleLabel()
        {
            subtitleLabel = LabelFactory.Design3.Create(transform, "subtitleLabel", SubtitleFontStyle, Colors.Design3.Text.Default);
            subtitleLabel.Alignment = TextAnchor.LowerLeft;
            subtitleLabel.OverflowMode = TextOverflowModes.Ellipsis;
        }

        /// <summary>
        /// A missing partner or empty logo URL only deactivates an existing logo, keeping the view
        /// for reuse. Otherwise the logo is created on first need, and a finished download marks
        /// the tile for relayout so it is placed with the loaded image.
        /// </summary>
        protected void SetPartnerLogo(PartnerViewModel partnerData)
        {
            if (partnerData == null || string.IsNullOrEmpty(partnerData.LogoImageUrl))
            {
                if (partnerLogo != null)
                {
                    partnerLogo.Active = false;
                }
            }
            else
            {
                if (partnerLogo == null)
                {
                    partnerLogo = Create<UICachedRawImageView>(transform, "partnerLogo");
                }

                partnerLogo.LoadRawImage = true;
                partnerLogo.Loaded += () =>
                {
                    NeedsLayoutChildren = true;
                };
                partnerLogo.Url = partnerData.LogoImageUrl;
                partnerLogo.Active = true;
            }
        }

        /// <summary>
        /// Tags are parented to the tag container and only sized here; LayoutTags positions them.
        /// The GameObject name carries the current count, so names restart from tag_0 after
        /// ClearTags.
        /// </summary>
        protected TileTagView AddTag(string iconPath, string text, Color backgroundColor, Color? textColor = null, Color? iconColor = null)
        {
            var tag = CreateTag(tagContainer.transform, $"tag_{tags.Count}_{text}", iconPath, text, backgroundColor, textColor, iconColor);
            tags.Add(tag);
            return tag;
        }

        protected void ClearTags()
        {
            tags.ForEach(x => Destroy(x.gameObject));
            tags.Clear();
        }

        /// <summary>
        /// Fixes the tag height at 24, which LayoutTags also uses as the row height when wrapping.
        /// </summary>
        private TileTagView CreateTag(Transform parent, string goName, string iconPath, string text, Color backgroundColor, Color? textColor = null, Color? iconColor = null)
        {
            var tag = Create<TileTagView>(parent, goName);
            tag.Height = 24;
            tag.EarlySet(iconPath, text, backgroundColor, textColor, iconColor);
            tag.TrimWidth();

            return tag;
        }
        

        protected void ClearAttributes()
        {
            attributes.ForEach(x => x.gameObject.Destroy());
            attributes.Clear();
        }

        /// <summary>
        /// Returns null and records nothing when the formatter says not to show, so callers must
        /// check the result. Shown views are parented to the tile, styled for large or smaller
        /// tiles, and laid out later in list order.
        /// </summary>
        protected UIRect AddAttribute(ApiBaseFormatter formatter, bool showIcon = true, Formatting.IconPosition iconPosition = Formatting.IconPosition.Top)
        {
            if (!formatter.ShouldShow)
            {
                return null;
            }

            var attribute = formatter.CreateValueView(
                transform,
                LargeTile ? LabelStyles.Text24Bold : LabelStyles.Text20Bold,
                Colors.Design3.Text.Default,
                showIcon,
                LargeTile ? 40 : 32,
                iconPosition: iconPosition);
            
            attributes.Add(attribute);
            return attribute;
        }

        /// <summary>
        /// Re-applies the font style on every pass because TitleFontStyle depends on the current
        /// width band, then trims to the available width and caps the height at TitleMaxHeight.
        /// </summary>
        protected virtual void LayoutTitleLabel()
        {
            if (titleLabel == null)
                return;

            LabelFactory.Design3.Style(titleLabel, TitleFontStyle);
            titleLabel.TrimSize(TitleTrimSize);
            titleLabel.Height = Mathf.Min(titleLabel.Height, TitleMaxHeight);
            
            titleLabel.Left = TitleInset.x;
            titleLabel.Bottom = Height - TitleInset.y;
        }

        protected virtual void LayoutSubtitleLabel()
        {
            if (subtitleLabel == null)
                return;
            
            // An empty subtitle is hidden but still positioned.
            subtitleLabel.Active = !string.IsNullOrEmpty(subtitleLabel.Text);

            LabelFactory.Design3.Style(subtitleLabel, SubtitleFontStyle);
            subtitleLabel.TrimSize(TitleTrimSize);

            subtitleLabel.Left = TitleInset.x;
            // Stacks the subtitle 24 above the title's top edge; without a title it takes the
            // title's own slot.
            subtitleLabel.Bottom = titleLabel != null ? titleLabel.Top - SubtitleTitleMargin : Height - TitleInset.y;
        }

        /// <summary>
        /// Places visible attributes in one row from AttributeLeftBottomInset, advancing by each
        /// width plus AttributeSpace; hidden ones take no space. On a large tile with widths 120
        /// and 90 they land at Left 48 and 188, both with Bottom at Height - 88.
        /// </summary>
        private void LayoutAttributes()
        {
            var currentArelativeXPosition = AttributeLeftBottomInset;
            
            foreach (var attribute in attributes)
            {
                if (attribute.Hidden) continue;
                
                attribute.Height = LargeTile ? 80 : MediumTile ? 65 : 33;
                attribute.NeedsLayoutChildren = true;
                
                // Height is set and the attribute laid out before placement so its Width is final
                // when used to advance the next position.
                attribute.LayoutChildrenIfNeeded();

                attribute.Left = currentArelativeXPosition.x;
                attribute.Bottom = Height - currentArelativeXPosition.y;
                
                currentArelativeXPosition += new Vector2(attribute.Width + AttributeSpace, 0);
            }
        }

        /// <summary>
        /// Fills the tile with the tag container, then places active tags right to left from the
        /// top-right corner, starting a new row when the next tag would cross the left edge.
        /// </summary>
        private void LayoutTags()
        {
            tagContainer.Size = Size;
            tagContainer.Position = Vector2.zero;
            tagContainer.Active = SuppressTags?.Invoke() != true;
            
            if (!tagContainer.Active) return;

            float rightInset = TagInset;
            float topInset = TagInset;
            
            foreach (var tag in tags)
            {
                if (!tag.Active) continue;

                tag.TrimWidth();

                // Example with a 300-wide container and three 100-wide tags: the first gets Right
                // 288, the second Right 184, and the third fails 100 + 220 > 296, so it wraps to
                // Top 40 (12 + 24 + 4) at Right 288.
                if (tag.Width + rightInset > tagContainer.Width - TagSpace)
                {
                    rightInset = TagInset;
                    topInset += tag.Height + TagSpace;
                }
                
                tag.Top = topInset;
                tag.Right = tagContainer.Width - rightInset;
                rightInset += tag.Width + TagSpace;
            }
        }

        /// <summary>
        /// Shows the caption tag only on large tiles whose view model has caption text; otherwise
        /// it is deactivated and left unpositioned.
        /// </summary>
        private void LayoutCaptionTagIfLarge()
        {
            var captionTagText = Data?.ViewModel?.CaptionTag;
            
            captionTag.Active = !string.IsNullOrEmpty(captionTagText) && LargeTile;
            
            if(!LargeTile || string.IsNullOrEmpty(captionTagText)) return;
            
            captionTag.Set(captionTagText, Colors.Design3.CollectionOverlay1, Colors.White);
            captionTag.TrimSize();
            captionTag.Width = Mathf.Min(captionTag.Width, Width - 56);
            captionTag.Top = CaptionTagInset;
            captionTag.Left = CaptionTagInset;
        }

        /// <summary>
        /// Puts the logo at the title's left edge, 18 above its top, scaled to a height of 40 on
        /// large tiles and 32 otherwise with its aspect kept.
        /// </summary>
        protected virtual void LayoutPartnerLogo()
        {
            if (partnerLogo == null || !partnerLogo.Active) return;
            
            partnerLogo.SetHeightPreserveAspect(PartnerLogoHeight);
            partnerLogo.Left = titleLabel.Left;
            partnerLogo.Bottom = titleLabel.Top - PartnerLogoTitleInset;
        }

        /// <summary>
        /// Order matters: the subtitle reads the title's final Top, so the title must be laid out
        /// first.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            LayoutTitleLabel();
            LayoutSubtitleLabel();
            LayoutTags();
            LayoutAttributes();
            LayoutCaptionTagIfLarge();
        }
    }
}
