/*
 * Builds one row of the avatar part list: a bordered card with a thumbnail, a title and
 * description, and on the right either an "owned" label or a coin-priced buy button. Initialize
 * creates every child view once, and the Set* methods only change content and set
 * NeedsLayoutChildren, so LayoutChildren places everything on the next layout pass. Ownership,
 * price and selection together decide what shows, through UpdateVisibility. UpdateVisibility then
 * calls UpdateSelected, which draws or clears the violet border. Selection is driven by the
 * content view's Button, whose click listener calls Select.
 */
using Sydenor.Backend.Translation;
using System;
using Sydenor.Backend.Avatar.Model;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Buttons;
using Consts = Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using TMPro;
using UnityEngine;

namespace Sydenor.UI.UserProfile.AvatarSetup.Common
{
    public class BasePartListViewItem : UIListViewItem
    {
        private const string CoinIconPath = "Images/Workouts/sydenor-coin";

        /// <summary>
        /// Hides the base DefaultHeight. With ContentInset 16 on top and bottom, a 200 px row gives
        /// a 168 px card (see GetContentViewHeight).
        /// </summary>
        public new const int DefaultHeight = 200;
        public const int ContentInset = 16;
        protected const int RightInset = 32;
        /// <summary>
        /// Square thumbnail edge. Text starts 48 px to its right, so with RightInset 32 the text
        /// begins at x = 32 + 104 + 48 = 184.
        /// </summary>
        private const int ImageSize = 104;

        protected UIView contentView;
        protected UnityEngine.UI.Button button;
        protected UICachedRawImageView imageView;
        protected UILabel titleLabel;
        protected UILabel descriptionLabel;
        protected UILabel ownedLabel;
        protected UIButton buyButton;
        /// <summary>
        /// Set only through SetOwned. It is read with IsSelected and the buy button text to decide
        /// which right-hand control is visible.
        /// </summary>
        protected bool owned;

        public bool IsSelected { get; private set; }
        public override UnityEngine.UI.Selectable SelectableComponent { get => button; }

        protected override void Initialize()
        {
            base.Initialize();
            BackgroundColor = Consts.Colors.Clear;
            Height = DefaultHeight;

            // Content view
            contentView = UIRect.Create<UIView>(transform);
            contentView.name = "contentView";
            contentView.BackgroundColor = Consts.Colors.Design3.Background.Canvas;
            contentView.AddComponent<MouseOverPointer>();
            button = contentView.AddComponent<UnityEngine.UI.Button>();
            button.onClick.AddListener(Select);

            // Image view
            imageView = UIRect.Create<UICachedRawImageView>(contentView.transform);
            imageView.name = "imageView";
            imageView.Size = new Vector2(ImageSize, ImageSize);
            // When a URL image finishes loading, the tint switches from the background colour to
            // white, and the row is laid out again for the new content.
            imageView.Loaded = () =>
            {
                UpdateImageViewColor();
                NeedsLayoutChildren = true;
            };

            // Title label
            titleLabel = LabelFactory.Design3.Create(contentView.transform, "titleLabel",
                                LabelStyles.Text24ExtraBold, Consts.Colors.Design3.Text.Default);
            titleLabel.EnableWordWrapping = true;
            titleLabel.OverflowMode = TextOverflowModes.Truncate;
            titleLabel.Alignment = TextAnchor.MiddleLeft;

            // Description label
            descriptionLabel = LabelFactory.Design3.Create(contentView.transform, "descriptionLabel",
                                LabelStyles.Text16Bold, Consts.Colors.Design3.Text.Muted);
            descriptionLabel.EnableWordWrapping = true;
            descriptionLabel.OverflowMode = TextOverflowModes.Truncate;
            descriptionLabel.Alignment = TextAnchor.MiddleLeft;

            // Owned label
            ownedLabel = LabelFactory.Design3.Create(contentView.transform, "ownedLabel",
                            LabelStyles.Text20Bold, Consts.Colors.Design3.Text.Subtle, I18n.General.Get("owned"));

            // Buy button
            var style = ButtonStyles.Accent.Medium.With(minWidth: ContentInset);
            // Forces the coin icon to white in both state colours, whatever the accent style would
            // give it.
            style = style.With(buttonColors: style.ButtonColors.With(icon: new StateColors(Color.white, Color.white)));
            buyButton = ButtonFactory.Design3.Create(contentView.transform, "buyButton",
                                style.With(layout: new SimpleButtonLayout(SimpleButtonLayout.LayoutType.IconLeftOfText)),
                                icon: Resources.Load<Sprite>(CoinIconPath));
            // Starts hidden. It only appears once SetPrice gives it non-empty text and the part is
            // not owned.
            buyButton.Hidden = true;

            // Applies the initial unselected state, so the card starts with border width 0 and a
            // clear border colour.
            UpdateSelected();
        }

        /// <summary>
        /// Each time the URL changes, UpdateImageViewColor runs. While the image is not loaded yet,
        /// it clears the current texture and tints the view with the row background, so an earlier
        /// texture is not left showing.
        /// </summary>
        public void SetImage(string url)
        {
            imageView.Url = url;
            UpdateImageViewColor();
        }

        /// <summary>
        /// Sets the texture directly, skipping URL loading, and sets the colour to white so it
        /// draws untinted.
        /// </summary>
        public void SetImage(Texture2D texture)
        {
            imageView.RawImage.Texture = texture;
            imageView.Color = Color.white;
        }

        public void SetTitle(string text)
        {
            titleLabel.Text = text;
            NeedsLayoutChildren = true;
        }

        public void SetDescription(string text)
        {
            descriptionLabel.Text = text;
            NeedsLayoutChildren = true;
        }

        public void SetOwned(bool owned)
        {
            this.owned = owned;
            UpdateVisibility();
        }

        /// <summary>
        /// A null price gives empty text, which UpdateVisibility treats as "no buy button". For
        /// example, 250 becomes "250" and shows the button if the part is not owned.
        /// </summary>
        public void SetPrice(int? price)
        {
            buyButton.Text = price.HasValue ? price.Value.ToString() : string.Empty;
            UpdateVisibility();
            NeedsLayoutChildren = true;
        }

        private void UpdateVisibility()
        {
            // The owned label appears only for an owned part that is not selected. An owned,
            // selected row shows neither the label nor the buy button.
            ownedLabel.Hidden = !owned || IsSelected;
            buyButton.Hidden = owned || string.IsNullOrEmpty(buyButton.Text);
            UpdateSelected();
        }

        /// <summary>
        /// Clears earlier listeners first, because the same row object can be reused for different
        /// parts. Without this, one click would fire the purchase for every part the row was bound
        /// to before.
        /// </summary>
        public void SetBuyButtonAction(Action<IAvatarSetupListData> buyButtonAction, IAvatarSetupListData part)
        {
            buyButton.OnClick.RemoveAllListeners();
            buyButton.OnClick.AddListener(() =>
            {
                buyButtonAction.Invoke(part);
            });
        }

        public virtual void SetSelected(bool selected)
        {
            // No-op when the state is unchanged, so repeated calls from list updates don't redo
            // visibility and border work.
            if (IsSelected == selected)
            {
                return;
            }
            IsSelected = selected;
            UpdateVisibility();
        }

        /// <summary>
        /// Left empty, as is OnSubmit below. Clicks reach selection only through the content view's
        /// Button listener added in Initialize.
        /// </summary>
        public override void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
        {
        }

        public override void OnSubmit(UnityEngine.EventSystems.BaseEventData eventData)
        {
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The card is the full row width and the virtual content height, centred in the row.
            // For example, a 200 px row gives a 168 px card with 16 px above and below.
            float h = GetContentViewHeight();
            contentView.Size = new Vector2(Width, h);
            contentView.Center = Size / 2;

            // Image view
            imageView.TrimSize(ImageSize, ImageSize, true);
            imageView.Left = RightInset;
            imageView.CenterY = h / 2;

            // Texts
            float left = imageView.Right + 48;
            // Text may extend up to GetMaxTitleLabelRight. For example, an 800 px row gives 584 −
            // 184 = 400 px of text width. Max(0, …) keeps narrow rows from getting a negative
            // width.
            float textWidth = Mathf.Max(0, GetMaxTitleLabelRight() - left);
            titleLabel.TrimSize();
            titleLabel.Width = textWidth;
            titleLabel.Left = left;

            textWidth = Mathf.Max(0, GetMaxDescriptionLabelRight() - left);
            // The description is trimmed to the text width so it wraps within that width. Its
            // height is then limited below when a title is also present.
            descriptionLabel.TrimSize(textWidth);
            descriptionLabel.Left = left;

            bool hasTitle = titleLabel.Text.Length > 0;
            bool hasMessage = descriptionLabel.Text.Length > 0;
            if (hasTitle && hasMessage)
            {
                float textSpacing = ContentInset;
                float initInset = 24; // View top/button bottom inset 
                // The description gets only the height left after 24 px above and below, the 16 px
                // gap and the title. For example, h 168 and a 30 px title leave 168 − 48 − 16 − 30
                // = 74 px. Taller text is cut to that height, and its overflow is truncated.
                float free = Mathf.Max(0, h - 2 * initInset - textSpacing - titleLabel.Height);
                if (descriptionLabel.Height > free)
                {
                    descriptionLabel.Height = free;
                }

                float textHeight = titleLabel.Height + textSpacing + descriptionLabel.Height;
                // The title, gap and description block is centred vertically as a whole inside the
                // card.
                titleLabel.Top = (h - textHeight) / 2;
                descriptionLabel.Top = titleLabel.Bottom + textSpacing;
            }
            else if (hasTitle)
            {
                titleLabel.CenterY = h / 2;
            }
            else if (hasMessage)
            {
                descriptionLabel.CenterY = h / 2;
            }

            // Owned label
            ownedLabel.TrimSize();
            ownedLabel.CenterY = contentView.Height / 2;
            // Centres the owned label within a 152 px column that ends RightInset from the right
            // edge. For example, Width 800 and a 60 px label give Right = 800 − (32 + 46) = 722.
            ownedLabel.Right = Width - (RightInset + (152 - ownedLabel.Width) / 2);

            // Buy button
            buyButton.SetPreferredWidth();
            buyButton.CenterY = contentView.Height / 2;
            buyButton.Right = Width - RightInset;
        }

        /// <summary>
        /// Both text limits reserve 216 px on the right for the owned label or buy button column.
        /// Subclasses can override them to change text width.
        /// </summary>
        protected virtual float GetMaxTitleLabelRight()
        {
            return Width - 216;
        }

        protected virtual float GetMaxDescriptionLabelRight()
        {
            return Width - 216;
        }

        /// <summary>
        /// Row height minus 16 px top and bottom. LayoutChildren uses this value for the card
        /// height and for all vertical centring.
        /// </summary>
        protected virtual float GetContentViewHeight()
        {
            return Height - 2 * ContentInset;
        }

        protected virtual void UpdateSelected()
        {
            if (IsSelected)
            {
                contentView.BorderWidth = 4;
                contentView.BorderColor = Consts.Colors.Design3.NonContextual.ElectricViolet.Default;
            }
            else
            {
                contentView.BorderWidth = 0;
                contentView.BorderColor = Consts.Colors.Clear;
            }
        }

        private void UpdateImageViewColor()
        {
            if (imageView.IsLoaded)
            {
                imageView.Color = Color.white;
            }
            else
            {
                imageView.Texture = null;
                imageView.Color = BackgroundColor;
            }
        }
    }
}
