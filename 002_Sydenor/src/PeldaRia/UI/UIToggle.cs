/*
 * Adds a Unity Toggle to this view and lays out three lazily created children: a background box, a
 * checkmark inside it, and a label to its right. The checkmark's visibility follows the toggle
 * value through a listener added at initialisation. TrimSize fits the whole control around the
 * background and the trimmed label.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PeldaRia.UI
{
    /// <summary>
    /// A checkbox: a Background box with a Checkmark shown while on, and a Label Space to its right.
    /// </summary>
    public class UIToggle : UIView
    {
        private UIView background;
        private UIView checkmark;
        private UILabel label;

        public UIView Background => background != null ? background : background = Create<UIView>(transform, "background");

        public UIView Checkmark => checkmark != null ? checkmark : checkmark = Create<UIView>(Background.transform, "checkmark");

        public UILabel Label => label != null ? label : label = Create<UILabel>(transform, "label");

        public Toggle ToggleComponent { get; private set; }

        public float Space { get; set; }

        public string Text
        {
            get => Label.Text;
            set
            {
                Label.Text = value;
                NeedsLayoutChildren = true;
            }
        }

        public bool IsOn
        {
            get => ToggleComponent.isOn;
            set => ToggleComponent.isOn = value;
        }

        public Toggle.ToggleEvent OnValueChanged => ToggleComponent.onValueChanged;

        protected override void Initialize()
        {
            base.Initialize();
            // Gives the view a clear image that takes raycasts, so clicks reach the Toggle on this
            // object.
            RaycastTarget = true;
            ToggleComponent = AddComponent<Toggle>();
            // The listener tracks later changes; the next line syncs the starting state, which
            // raises no event.
            ToggleComponent.onValueChanged.AddListener(on => Checkmark.Active = on);
            Checkmark.Active = ToggleComponent.isOn;
        }

        public override void TrimSize()
        {
            Label.TrimSize();
            // Width is box + Space + label and height is the taller of the two, so a 20×20 box,
            // Space 8 and a 60×24 label give 88×24.
            Size = new Vector2(Background.Width + Space + Label.Width, Mathf.Max(Background.Height, Label.Height));
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // Box and label are each centred vertically; at height 24, a 20-high box sits at y 2.
            Background.Position = new Vector2(0, (Height - Background.Height) / 2);
            Checkmark.Center = Background.Size / 2;
            Label.Position = new Vector2(Background.Width + Space, (Height - Label.Height) / 2);
        }
    }
}
