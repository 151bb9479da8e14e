/*
 * Shows a description in a label that hides itself when the text is empty, collapsing runs of
 * blank lines first. A registered update function watches the label's elision and, when it
 * changes, shows the "More" element and makes the root focusable and clickable. A click opens a
 * dialog with the full stored text.
 */
using System;
using System.Text.RegularExpressions;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Detail.Components
{
    public class DetailDescription : UitkTemplateScript
    {
        private readonly Label label;
        private readonly VisualElement descriptionMore;
        private string text;
        private bool isElided;

        public DetailDescription(VisualElement root) : base(root)
        {
            label = root.AssertQ<Label>("Text");
            descriptionMore = root.AssertQ("More");

            // Elision is known only after the label is laid out, so it is re-checked by an update
            // function rather than inside SetText.
            RegisterUpdateFunc(UpdateDescriptionElision, TimeSpan.Zero);
            SetDisplay(false);
            root.DeactivateChildrenPicking(false);
            root.AddToClassList("custom-cursor--pointer");
            root.Clicked(ShowDescriptionDialog, "showfulldescription");
        }

        public void SetText(string text)
        {
            this.text = RemoveLineSpaces(text);
            label.text = this.text;
            var empty = string.IsNullOrEmpty(this.text);
            SetDisplay(!empty);
            Root.pickingMode = empty ? PickingMode.Ignore : PickingMode.Position;
            // Reapplies the More element, focus and picking from the last seen elision state; a
            // new state is picked up by a later update.
            UpdateMoreButton();
        }

        private void UpdateDescriptionElision()
        {
            // Skips the label while it is hidden or before layout gives it a real height.
            if (!label.GetDisplay() || label.layout.height < 10)
            {
                return;
            }

            // Acts only when elision changes, so the element is not restyled on every update.
            if (isElided == label.isElided)
            {
                return;
            }

            isElided = label.isElided;
            UpdateMoreButton();
        }

        private void UpdateMoreButton()
        {
            descriptionMore.SetDisplay(isElided);
            Root.focusable = isElided;
            Root.pickingMode = isElided ? PickingMode.Position : PickingMode.Ignore;
        }

        private static string RemoveLineSpaces(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            // Two or more line breaks, with any whitespace between them, become one NewLine. For
            // example "a\n\n  \nb" becomes "a", NewLine, "b". A single line break is left as it
            // is.
            return Regex.Replace(text, @"(?:(?:\r\n|\n|\r)\s*){2,}", Environment.NewLine);
        }

        private void ShowDescriptionDialog()
        {
            Screens.ShowUitkDialog(new DescriptionDialog(text), true);
        }
    }
}
