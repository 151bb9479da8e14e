/*
 * Builds a dialog with a title, an optional body text and a row of styled buttons. Create
 * instantiates the dialog asset from UitkScreensManager and passes the new tree to the public
 * constructor. That constructor binds the TitleLabel, TextLabel and Buttons elements, then applies
 * the title, the text and the buttons. Each ButtonDefinition maps its style to a USS class and
 * gets an action that receives the dialog, so a handler can close or change it. SetButtons
 * replaces every button, while AddButton appends one.
 */
using System;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Dialogs
{
    public class SimpleDialog : UitkDialog
    {
        public override VisualElement Root { get; }

        public string Title
        {
	        get => titleLabel.text;
	        set => titleLabel.text = value;
        }
        public string Text
        {
	        get => textLabel.text;
	        set
	        {
		        textLabel.text = value;
		        // The text label is hidden when the value is null or empty, so no blank line is
		        // left under the title.
		        textLabel.SetDisplay(!string.IsNullOrEmpty(value));
	        }
        }

        public enum ButtonStyle
        {
            Active,
            Neutral,
            Passive,
            Destructive,
        }

        public struct ButtonDefinition
        {
            public ButtonStyle style;
            public string text;
            public Action<SimpleDialog> action;

            /// <summary>
            /// This constructor wraps a parameterless action into the dialog-taking form and
            /// ignores the dialog argument. The null-conditional call lets a null action act as a
            /// button that does nothing.
            /// </summary>
            public ButtonDefinition(ButtonStyle style, string text, Action action)
            {
                this.style = style;
                this.text = text;
                this.action = _ => action?.Invoke();
            }

            public ButtonDefinition(ButtonStyle style, string text, Action<SimpleDialog> action)
            {
                this.style = style;
                this.text = text;
                this.action = action;
            }
        }

        public static SimpleDialog Create(string title, string text, params ButtonDefinition[] buttons)
        {
            return new SimpleDialog(
                UitkScreensManager.Instance.GetDialogAsset<SimpleDialog>().Instantiate(),
                title,
                text,
                buttons);
        }

        Label titleLabel;
        Label textLabel;
        VisualElement buttonContainer;

        /// <summary>
        /// This constructor only binds the named elements. Q returns null for a name missing from
        /// the tree, and the setters would then fail.
        /// </summary>
        protected SimpleDialog(VisualElement root)
        {
            Root = root;
            titleLabel = root.Q<Label>("TitleLabel");
            textLabel = root.Q<Label>("TextLabel");
            buttonContainer = root.Q("Buttons");
        }

        public SimpleDialog(VisualElement root, string title, string text, params ButtonDefinition[] buttons)
            : this(root)
        {
            Title = title;
            Text = text;
            SetButtons(buttons);
        }

        public void SetButtons(params ButtonDefinition[] buttons)
        {
            buttonContainer.Clear();
            // A null array is treated as empty. The container is still cleared, so the dialog ends
            // up with no buttons.
            foreach (var button in buttons ?? Array.Empty<ButtonDefinition>())
            {
                AddButton(button);
            }
        }

        public void AddButton(ButtonDefinition button)
        {
            var buttonElement = new Button
            {
                text = button.text.ToUpper(),
            };
            
            buttonElement.style.marginLeft = buttonElement.style.marginRight = 8;
            buttonElement.AddToClassList("medium");
            // Any unlisted style value falls back to "default", the same class Neutral uses.
            var styleClass = button.style switch
            {
                ButtonStyle.Active => "highlight",
                ButtonStyle.Neutral => "default",
                ButtonStyle.Passive => "alternative",
                ButtonStyle.Destructive => "danger",
                _ => "default"
            };
            buttonElement.AddToClassList(styleClass);
            // The lambda captures this definition's copy of the struct and passes this dialog to
            // the action on each click.
            buttonElement.clicked += () => button.action?.Invoke(this);

            buttonContainer.Add(buttonElement);
        }
    }
}
