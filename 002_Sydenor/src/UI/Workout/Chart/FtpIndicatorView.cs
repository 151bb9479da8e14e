using System;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Utils.Units;
using Sydenor.Backend.User;
using PeldaRia.UI;
using PeldaRia.UI.Util;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Sydenor.UI.Workout.Chart
{
    public class FtpIndicatorView : UIView, IPointerEnterHandler, IPointerExitHandler
    {
        private const float TextAreaWidth = 120f;
        /// <summary>
        /// Plus and minus move the FTP by 5 W steps.
        /// </summary>
        private const int FtpIncrease = 5;

        private int ftp;

        public Action EditFtp;
        public Action<int> FtpChanged;

        private UIImage arrowImage;
        private UIView lineView;
        private UILabel titleLabel;
        private UILabel valueLabel;
        private SimpleButton setButton;
        private SimpleButton plusButton;
        private SimpleButton minusButton;

        private readonly Color backgroundHoverColor = new UnityEngine.Color32(111, 16, 231, 102);

        /// <summary>
        /// Always false, so setup takes the branch with only the edit button active and the
        /// plus/minus buttons off.
        /// </summary>
        private bool UseHoverControls => Platform.IsDesktop && false; //Design 3.0 - docasne vypnute

        protected override void Initialize()
        {
            base.Initialize();

            arrowImage = Create<UIImage>(transform, "arrowImage");
            arrowImage.Sprite = Resources.Load<Sprite>("Images/Design3/WorkoutChart/workout-graph-indicator");
            arrowImage.ImageType = UnityEngine.UI.Image.Type.Sliced;
            arrowImage.ImageComponent.pixelsPerUnitMultiplier = 2;
            arrowImage.Color = Colors.White;

            lineView = Create<UIView>(transform, "lineView");
            lineView.Height = 4;
            lineView.BackgroundColor = Colors.White;

            titleLabel = LabelFactory.Design3.Create(
                transform,
                "titleLabel",
                LabelStyles.Text16ExtraBoldUpper,
                Colors.Design3.Icon.OnColor,
                I18n.Get("WorkoutChartMyFtp"));

            valueLabel = LabelFactory.Design3.Create(
                transform,
                "valueLabel",
                LabelStyles.Text20ExtraBoldUpper,
                Colors.Design3.Text.OnColor,
                " ");

            titleLabel.EnableWordWrapping = valueLabel.EnableWordWrapping = false;
            titleLabel.Size = new Vector2(TextAreaWidth, 14);
            valueLabel.Size = new Vector2(TextAreaWidth, 24);

            setButton = ButtonFactory.Design3.Create(transform,
                "setButton",
                ButtonStyles.Secondary.XLargeRoundIcon.With(
                        null,
                        new ButtonColors(
                            new StateColors(Colors.White),
                            new StateColors(Colors.Clear),
                            new StateColors(Colors.Clear),
                            new StateColors(Colors.Design3.Icon.OnColor),
                            null),
                        ButtonStyles.RoundIconLayout(56),
                        iconSize: 30),
                null,
                Resources.Load<Sprite>("Images/Design3/WorkoutChart/icon-edit"),
                true,
                () => EditFtp?.Invoke());

            plusButton = ButtonFactory.Design3.Create(transform,
                "plusButton",
                ButtonStyles.Secondary.XLargeRoundIcon.With(iconSize: 40, layout: ButtonStyles.RoundIconLayout(72)),
                null,
                Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-plus"),
                true,
                Plus);

            minusButton = ButtonFactory.Design3.Create(transform,
                "minusButton",
                ButtonStyles.Secondary.XLargeRoundIcon.With(iconSize: 40, layout: ButtonStyles.RoundIconLayout(72)),
                null,
                Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-minus"),
                true,
                Minus);

            PlatformSpecificInit();
        }

        public void Set(int ftp)
        {
            this.ftp = ftp;

            valueLabel.Text = WattsFormatter.Format(ftp, global::PeldaRia.Utils.Formatters.UnitFormat.Style1);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            arrowImage.Size = new Vector2(112, Height);

            lineView.Left = arrowImage.Right;
            lineView.CenterY = Height * .5f;
            lineView.Width = Width - lineView.Left;

            setButton.CenterY = Height * .5f;
            setButton.Right = Width;
            
            plusButton.Right = Width;
            plusButton.Bottom = setButton.CenterY - 10;
            
            minusButton.Right = Width;
            minusButton.Top = setButton.CenterY + 10;

            titleLabel.Position = new Vector2(4, 8);

            valueLabel.Position = new Vector2(4, titleLabel.Bottom);
        }

        public SimpleButton GetSelectableButton()
        {
            // Returns null while the indicator is hidden, as for FTP tests, which lets the chart
            // fall back to selecting itself.
            return Active && setButton.Active ? setButton : null;
        }

        private void PlatformSpecificInit()
        {
            if (UseHoverControls)
            {
                setButton.Active = false;
                plusButton.Active = true;
                minusButton.Active = true;

                plusButton.HoverColors().OnHoverStateChanged += DesktopHoverUpdate;
                minusButton.HoverColors().OnHoverStateChanged += DesktopHoverUpdate;

                plusButton.Alpha = 0f;
                minusButton.Alpha = 0f;
            }
            else
            {
                setButton.Active = true;
                plusButton.Active = false;
                minusButton.Active = false;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            DesktopHoverUpdate(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            DesktopHoverUpdate(false);
        }

        private void DesktopHoverUpdate(bool on)
        {
            if (!UseHoverControls)
            {
                return;
            }
        }

        private void DesktopHighlightOn()
        {
            BackgroundColor = backgroundHoverColor;
            plusButton.Alpha = 1f;
            minusButton.Alpha = 1f;
            plusButton.Interactable = true;
            minusButton.Interactable = true;
        }

        private void DesktopHighlightOff()
        {
            BackgroundColor = Colors.Clear;
            plusButton.Alpha = 0f;
            minusButton.Alpha = 0f;
            plusButton.Interactable = false;
            minusButton.Interactable = false;
        }

        private void Plus()
        {
            OnFtpChange(ftp + FtpIncrease);
        }

        private void Minus()
        {
            OnFtpChange(ftp - FtpIncrease);
        }

        private void OnFtpChange(int newFtp)
        {
            // The new value is held within the allowed FTP range; at a limit the clamp leaves it
            // unchanged and no event is raised.
            var validatedNewFtp = Mathf.Clamp(newFtp, UserConstants.MmdFtp.Min, UserConstants.MmdFtp.Max);

            if (ftp == validatedNewFtp)
            {
                return;
            }

            // Only reports the change; the stored ftp and label update when Set is called again.
            FtpChanged?.Invoke(validatedNewFtp);
        }
    }
}
