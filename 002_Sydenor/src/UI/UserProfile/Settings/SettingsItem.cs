/*
 * A settings row that shows a title on the left and a value starting at the middle of its width.
 * After SetEditable, clicking the row hides the value and shows a numeric input field and a save
 * button. A static field holds the row currently being edited, so opening one row's editor closes
 * any other row's editor first. Saving parses the text and checks it against the range given to
 * SetEditable. A valid value goes to the supplied callback and closes the editor; an invalid one
 * shows the error label and refocuses an emptied field. Hover, selection and deselection switch
 * the background between clear and highlighted.
 */
using Sydenor.Backend.Translation;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.Maths;
using PeldaRia.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Sydenor.UI.UserProfile.Settings
{
    public class SettingsItem : UIButton
    {
        public UIInputField EditField { get; private set; }
        public SimpleButton SaveButton { get; private set; }

        private const float ReferenceWidth = 976f;
        private const float ReferenceHeight = 104f;
        private const float DefaultTitleColumnWidth = 194f;
        private const float TitleColumnRightInset = 20;

        private const string PencilIconPath = "Images/Workouts/Icons/icon-pencil";

        /// <summary>
        /// Shared by every row. It is set in StartEdit and cleared in EndEdit, so at most one row
        /// holds an open editor at a time.
        /// </summary>
        protected static SettingsItem currentlyEditedSettingsItem;

        private UILabel titleLabel;
        protected UILabel valueLabel;
        private UILabel wrongValueLabel;

        protected float titleColumnWidth;
        protected UIImage editIcon;
        private UIView bottomSeparatorView;
        private bool isEditable;
        protected System.Action<double> changeValueAction;
        protected bool editing;

        /// <summary>
        /// Game time before which OnDeselect is ignored and further clicks do not reopen the
        /// editor. It is set 0.05 seconds ahead on each accepted click.
        /// </summary>
        private float deselectTimeProtection;
        /// <summary>
        /// Range checked by SaveChanges through InBounds. It is set only by SetEditable and stays
        /// zero until then.
        /// </summary>
        private int minimalValue;
        private int maximalValue;

        /// <summary>
        /// Lets EndEdit keep the highlight while the pointer is still over the row.
        /// </summary>
        private bool pointerIsOver;

        protected override void Initialize()
        {
            base.Initialize();

            titleColumnWidth = DefaultTitleColumnWidth;
            Size = new Vector2(ReferenceWidth, ReferenceHeight);

            titleLabel = LabelFactory.Design3.Create(transform, "titleLabel", LabelStyles.Text24Bold, Colors.Design3.Text.Muted);
            valueLabel = LabelFactory.Design3.Create(transform, "valueLabel", LabelStyles.Text24ExtraBold, Colors.Design3.Text.Default);
            wrongValueLabel = LabelFactory.Design3.Create(transform, "wrongValueLabel", LabelStyles.Text14, Colors.Design3.Text.Negative);
            wrongValueLabel.Hidden = true;

            editIcon = Create<UIImage>(transform);
            editIcon.Sprite = Resources.Load<Sprite>(PencilIconPath);
            editIcon.name = "editIcon";
            editIcon.Size = new Vector2(32, 32);

            SaveButton = ButtonFactory.Design3.Create(transform, "SaveButton", ButtonStyles.Tertiary.Large, I18n.Other.Get("save", true), null, true, SaveChanges);
            SaveButton.Hidden = true;

            bottomSeparatorView = Create<UIView>(transform);
            bottomSeparatorView.name = "bottomSeparatorView";
            bottomSeparatorView.Height = 2;
            bottomSeparatorView.BackgroundColor = Colors.Design3.Border.Secondary;

            EditField = Create<UIInputField>(transform);
            EditField.name = "EditField";
            EditField.BackgroundColor = Colors.Clear;
            EditField.ContentType = TMP_InputField.ContentType.DecimalNumber;
            EditField.KeyboardType = TouchScreenKeyboardType.DecimalPad;
            EditField.Label.Font = Fonts.Design3.HeadingPro.DoubleExtraBold700;
            EditField.Label.FontSize = 24;
            EditField.Insets = new Insets(0, 0, 0, 0);
            EditField.Label.Color = Colors.White;
            EditField.Hidden = true;
            EditField.OnEnterPressed.AddListener((_) => SaveChanges());

            OnClick.AddListener(ActivateClick);

            SetNormalState();
        }

        public static void UpdateNavigationForTvOS()
        {
            // Unity's bool conversion is false both for null and for a destroyed object, so
            // nothing is checked when no row is being edited.
            if (currentlyEditedSettingsItem)
            {
                currentlyEditedSettingsItem.CheckForDeselectOnTvOS();
            }
        }

        protected virtual void CheckForDeselectOnTvOS()
        {
            // Focus on anything other than this row, its edit field or its save button counts as
            // leaving the row, which ends the edit through OnDeselect.
            if (EventSystem.current.currentSelectedGameObject != EditField.gameObject &&
                EventSystem.current.currentSelectedGameObject != SaveButton.gameObject &&
                EventSystem.current.currentSelectedGameObject != gameObject)
            {
                OnDeselect(null);
            }
        }

        /// <summary>
        /// Must be called before clicks do anything, because ActivateClick ignores rows that are
        /// not editable. The callback receives the parsed value unchanged, in whatever unit the
        /// field was typed in.
        /// </summary>
        public void SetEditable(int minValue, int maxValue, string wrongValueText, System.Action<double> changeValueAction)
        {
            isEditable = true;
            this.AddComponent<MouseOverPointer>();
            minimalValue = minValue;
            maximalValue = maxValue;
            wrongValueLabel.Text = wrongValueText;
            wrongValueLabel.TrimSize();
            this.changeValueAction = changeValueAction;
            NeedsLayoutChildren = true;
        }

        public void SetEditDisabledWithError(string errorText)
        {
            // Clearing isEditable makes ActivateClick ignore further clicks, so the error text
            // stays as the row's only feedback.
            isEditable = false;
            wrongValueLabel.Text = errorText;
            wrongValueLabel.TrimSize();
            wrongValueLabel.Active = true;
            NeedsLayoutChildren = true;
        }

        protected virtual void StartEdit()
        {
            editIcon.Hidden = true;
            valueLabel.Hidden = true;
            EditField.Hidden = false;
            SaveButton.Hidden = false;
            // The other row's EndEdit sets the shared field to null, and this row then claims it
            // on the next line.
            if (currentlyEditedSettingsItem && currentlyEditedSettingsItem != this)
            {
                currentlyEditedSettingsItem.EndEdit();
            }
            currentlyEditedSettingsItem = this;
            // The field opens empty rather than pre-filled with the current value.
            EditField.Text = "";
            EditField.ActivateInputField();
            editing = true;
        }

        public virtual void SaveChanges()
        {
            // double.TryParse here uses the current culture. For example, text "abc" fails parsing
            // and goes to the else branch. A number outside minimalValue..maximalValue, as judged
            // by InBounds, goes there too.
            if (double.TryParse(EditField.Text, out var value) && value.InBounds(minimalValue, maximalValue))
            {
                // The callback runs before EndEdit, so the callback can update the value label
                // while the editor is still open.
                changeValueAction(value);
                EndEdit();
            }
            else
            {
                // On bad input the editor stays open. The field is cleared and refocused so the
                // user can type again at once.
                wrongValueLabel.Hidden = false;
                EditField.Text = "";
                EditField.ActivateInputField();
            }
        }

        public virtual void EndEdit()
        {
            EditField.Hidden = true;
            SaveButton.Hidden = true;
            wrongValueLabel.Hidden = true;
            valueLabel.Hidden = false;
            editIcon.Hidden = false;
            editing = false;
            // If the pointer is still over the row, the highlight stays until OnPointerExit.
            if (!pointerIsOver)
            {
                SetNormalState();
            }

            // Cleared unconditionally, so calling EndEdit on any row empties the shared slot.
            currentlyEditedSettingsItem = null;
        }

        public void SetTitle(string title)
        {
            titleLabel.Text = title;
            titleLabel.TrimSize();
            NeedsLayoutChildren = true;
        }

        public void SetValue(string value)
        {
            valueLabel.Text = value;
            NeedsLayoutChildren = true;
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);
            SetHighlightedState();
            pointerIsOver = true;
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);
            pointerIsOver = false;

            // While editing, leaving the pointer does not drop the highlight. EndEdit restores the
            // normal state later.
            if (editing)
            {
                return;
            }

            SetNormalState();
        }

        private void ActivateClick()
        {
            // Example: a click at time 10.00 sets the guard to 10.05. A deselect arriving at 10.02
            // is then ignored, and so is a second click at 10.03.
            if (isEditable && deselectTimeProtection < Time.time)
            {
                deselectTimeProtection = Time.time + 0.05f;
                SetHighlightedState();
                StartEdit();
            }
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            SetHighlightedState();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            // Swallows the deselect that arrives within the guard window after the click that
            // opened the editor.
            if (Time.time < deselectTimeProtection)
            {
                return;
            }

            base.OnDeselect(eventData);
            SetNormalState();

            EndEdit();

            if (currentlyEditedSettingsItem == this)
            {
                currentlyEditedSettingsItem = null;
            }
        }

        private void SetNormalState()
        {
            BackgroundColor = Colors.Clear;
            editIcon.Hidden = true;
        }

        private void SetHighlightedState()
        {
            // The row being edited keeps its current background and icon state.
            if (currentlyEditedSettingsItem == this)
            {
                return;
            }

            BackgroundColor = Colors.Design3.Background.Subtle;
            // The pencil icon appears on highlight only for editable rows.
            editIcon.Hidden = !isEditable;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            titleLabel.Left = TitleColumnRightInset;
            titleLabel.CenterY = Height / 2;

            editIcon.Right = Width - 24;
            editIcon.CenterY = Height / 2;

            valueLabel.TrimSize();
            // The value column starts at half the row width, for example 488 for the 976 reference
            // width. The edit field copies this position below.
            valueLabel.Left = Width / 2;
            valueLabel.CenterY = Height / 2;

            EditField.Width = 64;
            EditField.Height = valueLabel.Height;
            EditField.Left = valueLabel.Left;
            EditField.CenterY = Height / 2;
            EditField.Label.Height = valueLabel.Height;

            bottomSeparatorView.Width = Width;
            bottomSeparatorView.Bottom = Height;
            
            SaveButton.CenterY = Height / 2;
            SaveButton.Right = Width - 24;

            wrongValueLabel.Height = Height;
            // The error label sits between the field and the save button. Its right edge is 24
            // left of the button, and its width leaves a 12 gap after the field's right edge (36 −
            // 24).
            wrongValueLabel.Width = SaveButton.Left - EditField.Right - 36;
            wrongValueLabel.CenterY = Height / 2;
            wrongValueLabel.Right = SaveButton.Left - 24;
        }
    }
}
