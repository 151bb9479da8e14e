/*
 * A menu entry made of an icon background holding an icon, plus a label, whose colours show three
 * states: selected, hovered or focused, and idle. The hover and focus handlers restyle only while
 * the button is unselected, and UpdateSelected applies the selected or idle colours whenever the
 * state changes. SetLayout switches margins and label visibility among the three
 * MenuView.ButtonLayout values. Navigation hands the focusable icon background to the navigation
 * helper.
 */
using Sydenor.UI.Common.Consts;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Elements;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Garage.Menu
{
    [UxmlElement]
    public partial class MenuButton : VisualElement
    {
        private readonly Label label;
        private readonly VisualElement iconBackground;
        private readonly VisualElement icon;

        private MenuView.ButtonLayout buttonLayout;
        private bool selected;

        public MenuButton()
        {
            AddToClassList("menuButton");
            AddToClassList("custom-cursor--pointer");

            // Only the icon background is focusable, so keyboard or gamepad focus lands on it, and
            // its FocusIn and FocusOut events bubble up to the handlers registered on this
            // element.
            iconBackground = new VisualElement
            {
                focusable = true
            };
            iconBackground.AddToClassList("menuButtonIconBackground");

            icon = new VisualElement();
            icon.AddToClassList("menuButtonIcon");

            Add(iconBackground);
            iconBackground.Add(icon);

            label = new Label();
            label.AddToClassList("bold18");
            label.AddToClassList("subtle");
            Add(label);

            RegisterCallback<MouseEnterEvent>(MouseEnter);
            RegisterCallback<MouseLeaveEvent>(MouseLeave, TrickleDown.NoTrickleDown);
            // Focus reuses the hover handlers, so a focused button looks like a hovered one.
            RegisterCallback<FocusInEvent>(MouseEnter);
            RegisterCallback<FocusOutEvent>(MouseLeave, TrickleDown.NoTrickleDown);

            // buttonLayout still holds its default value, Default, so this SetLayout call returns
            // early and leaves the margins unset until another layout is applied.
            UpdateSelected();
            SetLayout(buttonLayout);
        }

        public void Set(string title, string iconPath, MenuView.ButtonLayout buttonLayout = MenuView.ButtonLayout.Default)
        {
            label.text = title;
            icon.style.backgroundImage = new StyleBackground(Resources.Load<Sprite>(iconPath));

            SetLayout(buttonLayout);
        }

        public void SetSelected(bool selected)
        {
            // Returning on an unchanged value keeps a hovered, unselected button from being reset
            // to idle colours by UpdateSelected.
            if (this.selected == selected) return;

            this.selected = selected;

            UpdateSelected();
        }

        public void SetLayout(MenuView.ButtonLayout layout)
        {
            // A call with the current layout returns early, so Set with the same layout leaves
            // styles untouched.
            if (buttonLayout == layout) return;

            buttonLayout = layout;

            // Default adds 10 above and below, NoMargin drops the margins, and NoLabel also hides
            // the label.
            switch (layout)
            {
                case MenuView.ButtonLayout.Default:
                    style.marginTop = 10f;
                    style.marginBottom = 10f;
                    label.style.display = DisplayStyle.Flex;
                    break;
                case MenuView.ButtonLayout.NoMargin:
                    style.marginTop = 0f;
                    style.marginBottom = 0f;
                    label.style.display = DisplayStyle.Flex;
                    break;
                case MenuView.ButtonLayout.NoLabel:
                    style.marginTop = 0f;
                    style.marginBottom = 0f;
                    label.style.display = DisplayStyle.None;
                    break;
            }
        }

        public UitkNavigationExtensions.NavigationSetupHelper Navigation(UitkNavigation navigation)
        {
            // Navigation targets iconBackground because it, not this element, can take focus.
            return new UitkNavigationExtensions.NavigationSetupHelper(navigation, iconBackground);
        }

        private void UpdateSelected()
        {
            label.style.color = new StyleColor(selected
                ? Colors.Design3.Text.Default
                : Colors.Design3.Text.Subtle);

            iconBackground.style.backgroundColor = new StyleColor(selected
                ? Colors.White
                : Colors.Clear);

            icon.style.unityBackgroundImageTintColor = new StyleColor(selected
                ? Colors.Design3.Icon.OnColor
                : Colors.Design3.Icon.Inactive);
        }

        private void MouseLeave(object _)
        {
            // A selected button keeps its selected colours when the pointer or focus leaves.
            if (selected) return;

            label.style.color = new StyleColor(Colors.Design3.Text.Subtle);

            iconBackground.style.backgroundColor = new StyleColor(Colors.Clear);

            icon.style.unityBackgroundImageTintColor = new StyleColor(Colors.Design3.Icon.Inactive);
        }

        private void MouseEnter(object _)
        {
            if (selected) return;

            label.style.color = new StyleColor(Colors.Design3.Text.Default);

            iconBackground.style.backgroundColor = new StyleColor(Colors.Design3.Background.Subtle);

            icon.style.unityBackgroundImageTintColor = new StyleColor(Colors.Design3.Icon.Active);
        }
    }
}
