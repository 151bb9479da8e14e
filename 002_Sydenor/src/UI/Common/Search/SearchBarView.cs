/*
 * Search input with a search icon on the left, a clear button on the right, and a hint label that
 * shows while the input is shorter than MinInputLength. Editing only records the time of the last
 * change. Update polls the trimmed text every frame and raises ValueChanged once no edit has
 * happened for DelayedUpdate. It reports too-short text as an empty string and skips a value equal
 * to the last one sent. GetBorderNodes and Navigation register the input field and clear button
 * with a UINavigation and link them to surrounding nodes.
 */
using System;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using static Sydenor.UI.Common.Navigation.Node;
using Sydenor.UI.Common.Styles;
using Sydenor.Backend.Translation;
using PeldaRia.UI;
using PeldaRia.UI.Util;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Common.Search {
    public class SearchBarView : UIView {
        private global::PeldaRia.UI.UIImage searchIcon;
        private UILabel notEnoughInputLabel;
        public SimpleButton ClearButton { get; private set; }

        public global::PeldaRia.UI.UIInputField InputField { get; private set; }

        public string FieldPlaceholder {
            get { return InputField.PlaceholderText; }
            set { InputField.PlaceholderText = value; }
        }

        /// <summary>
        /// Trimmed text shorter than this shows the hint and is reported as empty. With the default
        /// of 3, "ab" is sent as "".
        /// </summary>
        public int MinInputLength { get; set; } = 3;

        /// <summary>
        /// The quiet time after the last edit before a value is reported. Zero reports on the first
        /// frame after any change.
        /// </summary>
        public TimeSpan DelayedUpdate { get; set; } = TimeSpan.Zero;

        private DateTime lastUpdate;

        public event Action<string> ValueChanged;

        protected override void Initialize() {
            base.Initialize();
            InputField = CreateInputField();
            searchIcon = CreateSearchIcon();

            // The 96-unit insets keep the text clear of the icon, which spans 36 to 84 from the
            // left, and of the clear button, which sits 36 from the right.
            InputField.LeftInset += 96;
            InputField.RightInset += 96;

            ClearButton = ButtonFactory.Design3.Create(transform, "ClearButton", ButtonStyles.SearchBarClearIcon, null, Resources.Load<Sprite>("Images/Design3/MainScreen/Search/icon-clear"),
                                                       true, OnClearButtonClicked);
            ClearButton.Active = false;

            notEnoughInputLabel = LabelFactory.Design3.Create(transform, "notEnoughInputLabel", LabelStyles.Text20Bold, Colors.Design3.Text.Muted);
            notEnoughInputLabel.Active = false;

            // Starting the clock here delays the first report by DelayedUpdate after creation.
            lastUpdate = DateTime.Now;
            Height = 120;
        }

        protected override void Start() {
            base.Start();
            // The hint text is built once here, so a MinInputLength changed after Start leaves the
            // hint showing the old number.
            notEnoughInputLabel.Text = I18n.Get("SearchHomeTabEnterMoreCharsWithParam", MinInputLength);
            notEnoughInputLabel.TrimSize();
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Starts as null, so the first report after the delay fires even for empty text, because
        /// "" differs from null.
        /// </summary>
        private string recentValue;

        protected override void Update() {
            base.Update();
            var text = InputField.Text.Trim();
            // The hint and the clear button react every frame, before the delay and the tvOS
            // checks below. Typing "ab" shows both at once, though no value is reported yet.
            notEnoughInputLabel.Active = text.Length > 0 && text.Length < MinInputLength;
            ClearButton.Active = text.Length > 0;

            // On tvOS nothing is reported while the on-screen keyboard is open.
            if (Platform.IsTvOs && TouchScreenKeyboard.visible) {
                return;
            }

            // Debounce: with DelayedUpdate set to 0.5 s and an edit at time 0, a frame at 0.3 s
            // returns here and the first frame at 0.5 s or later goes on to report.
            if (DateTime.Now - lastUpdate < DelayedUpdate) {
                return;
            }

            // clean up and treat it as no filtering beyond the default tags
            if (text.Length < MinInputLength) {
                text = string.Empty;
            }

            // Going from "abc" to "ab" reports "" once. Going on to "a" reports nothing more,
            // since the value is still "".
            if (recentValue == text) {
                return;
            }

            recentValue = text;
            ValueChanged?.Invoke(recentValue);
        }

        private void OnValueChanged(string text) {
            // The input field's change callback registered in CreateInputField. It only restarts
            // the debounce timer.
            lastUpdate = DateTime.Now;
        }

        private void OnClearButtonClicked() {
            lastUpdate = DateTime.Now - DelayedUpdate; // so the search apply happens instantly
            InputField.Text = string.Empty;
            ClearButton.Active = false;
        }

        public void Clear() {
            OnClearButtonClicked();
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();

            // The input field covers the whole bar. The icon, the clear button and the hint are
            // placed over it.
            InputField.Size = Size;

            searchIcon.CenterY = InputField.CenterY;
            searchIcon.Left = 36;

            ClearButton.CenterY = InputField.CenterY;
            ClearButton.Right = Width - 36;

            notEnoughInputLabel.CenterY = Height / 2;
            // The hint sits 36 units left of the clear button's position, even while the button is
            // hidden.
            notEnoughInputLabel.Right = ClearButton.Left - 36;
        }

        /// <summary>
        /// Subclasses override this to choose how the input field behaves in navigation.
        /// </summary>
        protected virtual ModePreset NavigationPreset => ModePresetLegacy;

        protected virtual global::PeldaRia.UI.UIInputField CreateInputField() {
            // Passing OnValueChanged here is what makes edits restart the debounce timer.
            return InputFieldFactory.Design3.Create(transform, "InputField", InputFieldStyles.Large, OnValueChanged, I18n.Get("SearchHomeTabInputFieldDefault"), 1);
        }

        private global::PeldaRia.UI.UIImage CreateSearchIcon() {
            var component = UIRect.Create<global::PeldaRia.UI.UIImage>(transform, "searchIcon");
            component.Sprite = Resources.Load<Sprite>("Images/Design3/MainScreen/Search/icon-search");
            component.Color = Colors.Design3.Icon.Muted;
            component.Size = new Vector2(48, 48);
            return component;
        }

        private (Node inputField, Node clearButton) GetNodes(UINavigation navigation) {
            var inputField = navigation.Add(InputField.InputFieldComponent, modePreset: NavigationPreset);
            var clearButton = navigation.Add(ClearButton.ButtonComponent);
            return (inputField, clearButton);
        }

        /// <summary>
        /// Only the input field node is exposed as the bar's border for the views around it.
        /// </summary>
        public Node.NavBox GetBorderNodes(UINavigation navigation) => new(GetNodes(navigation).inputField);

        public void Navigation(UINavigation navigation, Node.NavBox surroundings) {
            var (inputField, clearButton) = GetNodes(navigation);


            // Right moves from the field to the clear button, and the button's Left returns to the
            // field. The button has no right link. Down links are made only when there is a bottom
            // neighbour.
            inputField.Right(clearButton).Left(surroundings.Left).Up(surroundings.Top);
            clearButton.Left(inputField).Up(surroundings.Top);
            if (surroundings.Bottom != null) {
                inputField.Down(surroundings.Bottom);
                clearButton.Down(surroundings.Bottom);
            }
        }
    }
}
