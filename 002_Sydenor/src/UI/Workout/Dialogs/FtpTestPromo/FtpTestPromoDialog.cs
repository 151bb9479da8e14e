/*
 * Shows a dialog promoting an FTP test, with a title, a message, an image loaded from resources, a
 * proceed button and a skip button. Proceed hides the dialog and pushes the detail screen of the
 * "ftp-test" collection. Skip hides it and runs the action given through SetSkipAction, if one was
 * set. Sizing adds the image and fixed spacing to the base height, and layout moves the top inset
 * below the image so the base content follows it.
 */
using System;
using JetBrains.Annotations;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Sort;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;
using UnityEngine;
using Screens = Sydenor.UI.Common.ScreenSystem.Screens;
using static Sydenor.Backend.Translation.I18n;

namespace Sydenor.UI.Workout.Dialogs.FtpTestPromo
{
    public class FtpTestPromoDialog : Design3Dialog
    {
        public override Color? CustomOverlayColor => Colors.Design3.Background.OverlayDialog;

        private const string ImagePath = "Images/Design3/MainScreen/Workout/ftp-promo-dialog";
        /// <summary>
        /// Age in days of the last FTP test beyond which a fresh test counts as needed; the workout
        /// tile reads it.
        /// </summary>
        public const int FreshFtpTestNeededLimit = 30;

        [CanBeNull]
        private Action skipAction;
        private UIRawImage image;

        protected override void Initialize()
        {
            base.Initialize();

            DefaultWidth = 960f;
            BackgroundColor = Colors.Clear;

            SetTitle(Get("WorkoutFtpTestPromoDialogTitle"));
            SetMessage(Get("WorkoutFtpTestPromoDialogMessage"));

            AddButton(Get("WorkoutFtpTestPromoDialogButtonAction"), DialogActionStyle.Default, ProceedButtonAction);
            ButtonFactory.Design3.Style(AddButton(Get("WorkoutFtpTestPromoDialogButtonSkip"), DialogActionStyle.Cancel,
                SkipButtonAction), ButtonStyles.Tertiary.XLarge);
            
            image = UIRect.Create<UIRawImage>(transform, nameof(image));
            image.Texture = Resources.Load<Texture>(ImagePath);
            image.Top = Insets.top;
        }

        public override void SetPreferredSize()
        {
            base.SetPreferredSize();
            var desiredWidth = Width - Insets.leftRight;
            image.SetWidthPreserveAspect(desiredWidth);
            // The 40 and 48 add spacing around the image; the 48 is the same gap that
            // LayoutChildren puts below the image.
            Height += image.Height + 40f + 48f;
        }

        protected override void LayoutChildren()
        {
            image.CenterX = Width * 0.5f;
            // Moving the top inset to 48 below the image makes the base layout place title,
            // message and buttons under it, so this must run before base.LayoutChildren.
            Insets = new Insets(Insets.left, image.Bottom + 48f, Insets.right, Insets.bottom);
            
            base.LayoutChildren();
        }

        public void SetSkipAction(Action skip) => skipAction = skip;

        private void ProceedButtonAction()
        {
            this.HideDialog();
            Screens.Push(new CollectionDetailScreenAddress("ftp-test", "Workout"));
        }

        private void SkipButtonAction()
        {
            this.HideDialog();
            skipAction?.Invoke();
        }
    }
}
