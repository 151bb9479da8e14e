/*
 * Makes a clickable view from a Unity Button with an optional icon and label laid out in one row.
 * The icon and label are created hidden by CreatePart; Initialize creates both and shows the
 * label, while setting Icon shows the image only when a sprite is given. HasImage and HasLabel
 * decide what takes part in sizing, so an inactive or empty part takes no room and adds no Space.
 * SetPreferredWidth and LayoutChildren follow the same sum of insets, icon, Space and label, and
 * the pointer and selection handlers are empty hooks for subclasses.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeldaRia.UI
{
    /// <summary>
    /// A clickable view with an icon and a label in a row: LeftInset, icon, Space, label, RightInset.
    /// </summary>
    public class UIButton : UIView, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        private Button button;
        protected UIImage image;
        protected UILabel label;

        /// <summary>
        /// Found on the game object or added on first read, then cached.
        /// </summary>
        public Button ButtonComponent => button != null ? button : button = GetComponent<Button>() ?? gameObject.AddComponent<Button>();

        public Button.ButtonClickedEvent OnClick => ButtonComponent.onClick;

        public UIImage Image => image != null ? image : image = CreatePart<UIImage>("image");

        public UILabel Label => label != null ? label : label = CreatePart<UILabel>("label");

        /// <summary>
        /// Counts the icon only while it is active and has a sprite.
        /// </summary>
        public bool HasImage => image != null && image.Active && image.Sprite != null;

        /// <summary>
        /// Counts the label only while it is active and its text is not empty.
        /// </summary>
        public bool HasLabel => label != null && label.Active && !string.IsNullOrEmpty(label.Text);

        public Sprite Icon
        {
            get => image != null ? image.Sprite : null;
            set
            {
                Image.Sprite = value;
                // A null icon hides the image so it takes no room in the row; a real one resizes
                // the image to the sprite's pixel size.
                Image.Active = value != null;
                if (value != null)
                {
                    Image.SetNativeSize();
                }
                NeedsLayoutChildren = true;
            }
        }

        public string Text
        {
            get => label != null ? label.Text : string.Empty;
            set
            {
                Label.Text = value;
                NeedsLayoutChildren = true;
            }
        }

        public IconPosition IconPosition { get; set; } = IconPosition.Left;

        public bool Interactable
        {
            get => ButtonComponent.interactable;
            set => ButtonComponent.interactable = value;
        }

        public float Space { get; set; } = 8;

        public float LeftInset { get; set; }

        public float RightInset { get; set; }

        public float MinWidth { get; set; }

        public float MaxWidth { get; set; } = float.MaxValue;

        /// <summary>
        /// Makes the button as wide as its insets, icon, space and label, within MinWidth and MaxWidth.
        /// </summary>
        public virtual void SetPreferredWidth()
        {
            var width = LeftInset + RightInset;
            if (HasImage)
            {
                width += Image.Width;
            }
            if (HasLabel)
            {
                // Space is added only when an icon precedes the label, for example insets 10 and
                // 10, a 24-wide icon, Space 8 and a 60-wide label give 112 before clamping.
                width += Label.GetTrimmedSize().x + (HasImage ? Space : 0);
            }
            Width = Mathf.Clamp(width, MinWidth, MaxWidth);
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
        }

        protected override void Initialize()
        {
            base.Initialize();
            RaycastTarget = true;
            // The button tints the view's own ImageComponent for its states, not the icon.
            ButtonComponent.targetGraphic = ImageComponent;
            // Created hidden; the image stays hidden until Icon is set.
            image ??= CreatePart<UIImage>("image");
            label ??= CreatePart<UILabel>("label");
            label.Active = true;
        }

        /// <summary>
        /// Icon and label share the row, centred together between the insets.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            var labelWidth = 0f;
            if (HasLabel)
            {
                // Trims the label to the width left after the insets and any icon plus Space,
                // never below zero, so long text cannot widen the row past the button.
                Label.TrimSize(Mathf.Max(0, Width - LeftInset - RightInset - (HasImage ? Image.Width + Space : 0)));
                labelWidth = Label.Width;
            }
            var contentWidth = (HasImage ? Image.Width : 0) + labelWidth + (HasImage && HasLabel ? Space : 0);
            // Centres the icon and label together between the insets, for example Width 200,
            // insets 10 and 10 and content 112 give x = 10 + 39 = 49.
            var x = LeftInset + (Width - LeftInset - RightInset - contentWidth) / 2;
            var imageFirst = IconPosition == IconPosition.Left;
            if (HasImage)
            {
                // With the icon on the right, it follows the label and the Space.
                Image.Left = imageFirst ? x : x + labelWidth + (HasLabel ? Space : 0);
                Image.CenterY = Height / 2;
            }
            if (HasLabel)
            {
                Label.Left = imageFirst && HasImage ? x + Image.Width + Space : x;
                Label.CenterY = Height / 2;
            }
        }

        /// <summary>
        /// Every part starts inactive so it takes no room until something shows it.
        /// </summary>
        private T CreatePart<T>(string partName) where T : UIRect
        {
            var part = Create<T>(transform, partName);
            part.Active = false;
            return part;
        }
    }
}
