/*
 * Lets the user enter an FTP value for the workout, checks it against the allowed range, and
 * offers a one-click estimate from the controller plus a notice that opens an FTP test. Every edit
 * of the field runs OnFtpInputFieldValueChanged, which switches the error border and message and
 * tells the panel through ShowStartButton whether starting is allowed. It also forwards valid
 * values to Controller.OnFtpChange. Controller must be assigned before the field is edited or the
 * estimate button is pressed, since both paths read it. The layout stacks the description, field,
 * optional error and notice from top to bottom.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Search.FilterPanel;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Workout.Common;
using PeldaRia.UI;
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Model;
using Node = Sydenor.UI.Common.Navigation.Node;
using Sydenor.Backend.User;
using Sydenor.Backend.Translation;

namespace Sydenor.UI.Workout.Dialogs.WorkoutSettings
{
    public class FtpSettingsView : UIRect, IFilterSection
    {
        private const float VerticalSpacingSmall = 8f;
        private const float VerticalSpacingLarge = 32f;
        private UILabel descriptionLabel;
        private UIWorkoutInputField ftpInputField;
        private SimpleButton autoEstimateButton;
        private UILabel ftpOutOfRangeLabel;
        /// <summary>
        /// Invoked with true when the field holds a valid FTP and false otherwise; the panel uses
        /// it to show or hide its start button.
        /// </summary>
        public Action<bool> ShowStartButton;
        private UIImageLabel ftpPromoLabel;

        public WorkoutSettingsPanelViewController Controller { get; set; }

        public int Ftp
        {
            // Reading requires integer text in the field; int.Parse throws on empty or non-numeric
            // text.
            get => int.Parse(ftpInputField.Text);
            set => ftpInputField.Text = value.ToString();
        }

        protected override void Initialize()
        {
            base.Initialize();

            LayoutChildrenMode = LayoutChildrenModeType.Width;
            descriptionLabel = LabelFactory.Design3.Create(transform, "descriptionLabel",
                LabelStyles.Text20, Colors.Design3.Text.Muted, I18n.Get("WorkoutSettingsFtpDescriptionLabel"));
            ftpInputField = Create<UIWorkoutInputField>(transform, "ftpInputField");
            ftpInputField.ContentType = TMP_InputField.ContentType.IntegerNumber;
            ftpInputField.OnValueChanged.AddListener(OnFtpInputFieldValueChanged);
            autoEstimateButton = ButtonFactory.Design3.Create(transform, "autoEstimateButton",
                ButtonStyles.TextButton.With(ButtonStyles.TextButton.LabelStyle.With(fontSize: 20, fontStyle: FontStyles.Underline),
                    buttonColors: ButtonStyles.TextButton.ButtonColors.With(
                        text: new StateColors(Colors.Design3.NonContextual.JeansBlue.Default,
                            Colors.Design3.NonContextual.JeansBlue.Muted)), 
                    inset: 24),
                I18n.Get("WorkoutSettingsAutoEstimateLabel"), action: ShowEstimation);
            ftpOutOfRangeLabel = LabelFactory.Design3.Create(transform, "ftpOutOfRangeLabel",
                LabelStyles.Text18Bold, Colors.Design3.NonContextual.CrimsonRed.Default,
                I18n.Get("FtpOutOfRangeLabel", UserConstants.MmdFtp.Min, UserConstants.MmdFtp.Max));
            ftpOutOfRangeLabel.Hidden = true;

            ftpPromoLabel = SectionView.CreateNoticeLabel(transform, "ftpPromoLabel",
                I18n.Get("WorkoutFtpTestPromoSettingsNotice"));
            ftpPromoLabel.HorizontalAlignment = HorizontalAlignment.Left;
            ftpPromoLabel.Insets = new Insets(24f);
            ftpPromoLabel.Label.EnableWordWrapping = true;
            ftpPromoLabel.AddComponent<MouseOverPointer>();
            // Clicking the notice pushes the collection detail screen for the "ftp-test" workout
            // collection.
            ftpPromoLabel.AddComponent<Button>().onClick.AddListener(() =>
                UIController.Instance.ScreensController.Push(new CollectionDetailScreenAddress("ftp-test", CollectionType.Workout.ToString())));
            ftpPromoLabel.Label.RichText = true;
            // The translated notice holds a [[[linkcolor]]] marker, which is replaced with the
            // link colour as #RRGGBB so that rich text draws the link in that colour.
            ftpPromoLabel.Label.Text = ftpPromoLabel.Label.Text.Replace("[[[linkcolor]]]", "#" + ColorUtility.ToHtmlStringRGB(Colors.Design3.Link.Rest));
        }

        /// <summary>
        /// The border colour and the out-of-range label always switch together.
        /// </summary>
        private void ShowFtpErrorMessage(bool show)
        {
            if (show)
            {
                ftpInputField.BorderColor = UIWorkoutInputField.ErrorBorderColor;
            }
            else
            {
                ftpInputField.BorderColor = UIWorkoutInputField.DefaultBorderColor;
            }
            ftpOutOfRangeLabel.Active = show;
        }

        private void OnFtpInputFieldValueChanged(string s)
        {
            // Only text that parses and lies in the MmdFtp range reaches the controller; invalid
            // text leaves the controller's FTP unchanged.
            if (int.TryParse(s, out int ftp) && UserConstants.MmdFtp.IsValid(ftp))
            {
                ShowFtpErrorMessage(false);
                ShowStartButton?.Invoke(true);

                // The estimate button is hidden while the field equals the estimate and comes back
                // as soon as the value differs.
                autoEstimateButton.Active = !(ftp == Controller.EstimatedFtp);

                Controller.OnFtpChange(ftp);
            }
            else
            {
                ShowFtpErrorMessage(true);
                ShowStartButton?.Invoke(false);
                // With invalid input the estimate button is always shown.
                autoEstimateButton.Active = true;
            }

            // The error label's visibility moves the notice, so a relayout is requested after
            // every edit.
            NeedsLayoutChildren = true;
        }

        private void ShowEstimation()
        {
            autoEstimateButton.Active = false;
            // Writes the controller's estimate into the field, after hiding the button that
            // requested it.
            Ftp = Controller.EstimatedFtp;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            descriptionLabel.Position = Vector2.zero;
            ftpInputField.Width = Width;
            ftpInputField.Position = new Vector2(0, descriptionLabel.Bottom + VerticalSpacingLarge);

            autoEstimateButton.SetPreferredSize();
            autoEstimateButton.CenterY = ftpInputField.CenterY;
            // The button overlays the field's right end, 40 in from its edge and centred on it
            // vertically.
            autoEstimateButton.Right = ftpInputField.Right - 40f;

            ftpOutOfRangeLabel.TrimSize();
            ftpOutOfRangeLabel.Left = 0;
            ftpOutOfRangeLabel.Top = ftpInputField.Bottom + VerticalSpacingSmall;

            // The notice goes 32 below the error label when that label is active, otherwise 32
            // below the field.
            ftpPromoLabel.Position = new Vector2(0, (ftpOutOfRangeLabel.Active ? ftpOutOfRangeLabel.Bottom : ftpInputField.Bottom) + VerticalSpacingLarge);
            ftpPromoLabel.Width = Width;
            ftpPromoLabel.LayoutChildrenIfNeeded();
            // The inner label leaves 24 on the right, matching the 24 insets set in Initialize;
            // its trimmed height plus the bottom inset gives the notice its height.
            ftpPromoLabel.Label.Width = ftpPromoLabel.Width - ftpPromoLabel.Label.Left - 24f;
            ftpPromoLabel.Label.TrimHeight();
            ftpPromoLabel.Height = ftpPromoLabel.Label.Bottom + ftpPromoLabel.Insets.bottom;

            // The notice is the last child, so its bottom is the view's height.
            Height = ftpPromoLabel.Bottom;
        }

        private (Node ftpInputField, Node autoEstimate, Node ftpPromo) GetNodes(UI.Common.Navigation.UINavigation navigation) 
            => (navigation.Add(ftpInputField.InputFieldComponent), 
                navigation.Add(autoEstimateButton.ButtonComponent), 
                navigation.Add(ftpPromoLabel.GetComponent<Button>()));

       public Node.NavBox GetBorderNodes(UI.Common.Navigation.UINavigation navigation)
       {
           (Node ftpInputField, Node autoEstimate, Node ftpPromo) = GetNodes(navigation);
           // The field is given as the main node and the notice as the bottom node of this
           // section's border.
           return new Node.NavBox(ftpInputField, bottom: ftpPromo);
       }

       public void Navigation(UI.Common.Navigation.UINavigation navigation, Node.NavBox neighbours, RectTransform panel, bool last)
        {
            (Node ftpInputField, Node autoEstimate, Node ftpPromo) = GetNodes(navigation);
            // The field and the estimate button form a horizontal pair; both go down to the
            // notice, and the notice goes up to the field.
            ftpInputField.Left(neighbours.Left).Right(autoEstimate).Up(neighbours.Top).Down(ftpPromo);
            autoEstimate.Left(ftpInputField).Right(neighbours.Right).Up(neighbours.Top).Down(ftpPromo);
            ftpPromo.Left(neighbours.Left).Right(neighbours.Right).Up(ftpInputField).Down(neighbours.Bottom);
        }

        public Action NeedsNavigationUpdate { get; set; }
    }
}
