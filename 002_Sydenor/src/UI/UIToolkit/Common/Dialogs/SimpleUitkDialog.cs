/*
 * A general message dialog with a title, optional text, an optional image and a row of buttons
 * built from ButtonDefinition values. The protected constructor instantiates the asset, finds the
 * named elements and hides the image until SetImage is called. The public constructor then sets
 * the title (also used as Id), the text and the buttons. Each button either awaits an async
 * action, runs a sync action, or only closes the dialog. When HideDialogAfterClick is set, it
 * closes with the definition's CloseResult. The Style setter copies the optional background color
 * onto the Background element.
 */
using System;
using UnityEngine;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Dialogs
{
    public class SimpleUitkDialog : UitkDialog
    {
        public enum ButtonStyle
        {
            Highlight,
            Default,
            Alternative,
            Danger
        }

        /// <summary>
        /// The sync constructor wraps the parameterless action in a delegate that ignores the
        /// dialog, so Action is non-null even when no action is given. The async constructor leaves
        /// Action null.
        /// </summary>
        public readonly struct ButtonDefinition
        {
            public ButtonStyle Style { get; }
            public string Text { get; }
            public Action<SimpleUitkDialog> Action { get; }
            public Func<System.Threading.Tasks.Task> AsyncAction { get; }
            public bool HideDialogAfterClick { get; }
            public object CloseResult { get; }

            public ButtonDefinition(ButtonStyle style, string text, Action action = null, bool closeDialog = true, System.Object setResult = null)
            {
                Style = style;
                Text = text;
                // Because this wrapper is never null, AddButton's close-only branch is reached
                // only through the async constructor with a null task.
                Action = x => action?.Invoke();
                AsyncAction = null;
                HideDialogAfterClick = closeDialog;
                CloseResult = setResult;
            }

            public ButtonDefinition(ButtonStyle style, string text, Func<System.Threading.Tasks.Task> asyncAction, bool closeDialog = true, System.Object setResult = null)
            {
                Style = style;
                Text = text;
                Action = null;
                AsyncAction = asyncAction;
                HideDialogAfterClick = closeDialog;
                CloseResult = setResult;
            }
        }

        #region <Public Area>

        #region <Properties>

        private readonly VisualElement image;
        public override VisualElement Root { get; }

        public string Title
        {
            get => titleLabel.text;
            set => titleLabel.text = value;
        }

        public string Text
        {
            get => textLabel.text;
            set => textLabel.SetTextOrHide(value);
        }

        public override PlacementStyle Style
        {
            get => base.Style;
            set
            {
                base.Style = value;
                // A style without a background color sets the inline color to StyleKeyword.None
                // instead of keeping the previous style's color.
                if (value.BackgroundColor.HasValue)
                    Root.AssertQ("Background").style.backgroundColor = value.BackgroundColor.Value;
                else
                    Root.AssertQ("Background").style.backgroundColor = StyleKeyword.None;
            }
        }

        #endregion


        #region <Methods>

        public SimpleUitkDialog(string title, string text, params ButtonDefinition[] buttons) : this()
        {
            Title = title;
            // The title doubles as the dialog Id, so dialogs with the same title share an Id.
            Id = title;
            Text = text;
            SetButtons(buttons);
        }

        #endregion

        #region <Overridables>

        public override void OnEscape()
        {
            // Escape runs the base class's close action if one is set, and otherwise does nothing.
            CloseActionInternal?.Invoke();
        }

        #endregion

        public void SetImage(Sprite sprite)
        {
            image.SetDisplay(true);
            // The image was hidden in the constructor and is shown only once a sprite is given.
            image.style.backgroundImage = Background.FromSprite(sprite);
        }

        public void SetButtons(params ButtonDefinition[] buttons)
        {
            // Existing buttons are replaced, and a null array adds none. One button gets no
            // explicit width, while four buttons get 25% each, plus a 12-pixel margin on each
            // side.
            buttonContainer.Clear();
            foreach (var button in buttons ?? Array.Empty<ButtonDefinition>())
            {
                AddButton(button, buttons.Length <= 1 ? 0 : 100f / buttons.Length);
            }
        }

        public void AddButton(ButtonDefinition definition, float widthPercent = 0f)
        {
            var button = new Button
            {
                text = definition.Text.ToUpper(), style =
                {
                    marginLeft = 12,
                    marginRight = 12
                }
            };
            button.AddToClassList("medium");

            if (widthPercent > 0)
                button.style.width = new Length(widthPercent, LengthUnit.Percent);

            // Any unlisted enum value falls back to the "default" class.
            button.AddToClassList(definition.Style switch
            {
                ButtonStyle.Highlight => "highlight",
                ButtonStyle.Default => "default",
                ButtonStyle.Alternative => "alternative",
                ButtonStyle.Danger => "danger",
                _ => "default"
            });

            if (definition.AsyncAction != null)
            {
                // The dialog stays open while the task runs and closes only after it completes.
                button.AsyncClicked(async () =>
                {
                    await definition.AsyncAction();
                    if (definition.HideDialogAfterClick)
                    {
                        Close(definition.CloseResult);
                    }
                });
            }
            else if (definition.Action != null)
            {
                button.Clicked(() =>
                {
                    // The dialog is closed before the action runs, and the action still receives
                    // this dialog instance.
                    if (definition.HideDialogAfterClick)
                    {
                        Close(definition.CloseResult);
                    }

                    definition.Action(this);
                });
            }
            else if (definition.HideDialogAfterClick)
            {
                // A definition with no action and no close flag gets no click handler at all.
                button.Clicked(() => Close(definition.CloseResult));
            }

            buttonContainer.Add(button);
        }

        #region <Constructors>

        protected SimpleUitkDialog()
        {
            // These lookups use Q rather than AssertQ, so the element names must exist in the
            // asset for the later accesses to work.
            Root = UitkScreensManager.Instance.GetDialogAsset<SimpleUitkDialog>().Instantiate();
            image = Root.Q("Image");
            image.SetDisplay(false);
            titleLabel = Root.Q<Label>("TitleLabel");
            textLabel = Root.Q<Label>("TextLabel");
            buttonContainer = Root.Q("Buttons");
        }
        #endregion

        #endregion


        #region <Private Area>

        #region <Private Fields>

        private readonly Label titleLabel;
        private readonly Label textLabel;
        private readonly VisualElement buttonContainer;
      

        #endregion

        #region <Private Methods>

        #endregion

        #region <Constructors>

        #endregion

        #endregion
    }
}
