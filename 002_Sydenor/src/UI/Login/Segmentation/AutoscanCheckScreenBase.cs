/*
 * Lays out the screen that asks the user to prepare a trainer before scanning. It shows a header
 * and subtitle, three numbered requirement cards in a row joined by a line through their badges, a
 * close button and logo at the top, and a bottom bar with the manual connection hint and button
 * beside the start scan button. Awake attaches the controller, whose StartAutoscan and
 * StartManualConnection become button actions in Initialize; the controller later calls SetState
 * as adapter availability changes. Subclasses pick the text styles, card type and sizes and place
 * the header and first card, and LayoutChildren places everything else relative to those two.
 */
using System;
using PeldaRia.UI;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Device;
using Sydenor.UI.Login.SignUp;
using Sydenor.UI.Sys.RemoteAnalytics;
using UnityEngine;
using UnityEngine.Events;


namespace Sydenor.UI.Login.Segmentation
{
    public abstract class AutoscanCheckScreenBase : BaseSignUpScreen, IScaling<DashboardScaling>
    {
        /// <summary>
        /// Added in Awake; Initialize binds its methods as button actions, so it must be set before
        /// Initialize runs.
        /// </summary>
        protected AutoscanCheckScreenController controller;
        
        protected UILabel ConnectTrainerHeader;
        protected UILabel ConnectTrainerCheckLabel;
        /// <summary>
        /// Connects the card badges. It is created before the cards, so under Unity UI sibling
        /// order the cards and their badges draw over it.
        /// </summary>
        private UIView line;
        private UIView bottomWrapper;
        
        
        /// <summary>
        /// Card 1 carries the adapter label and stays interactable in SetState, while cards 2 and 3
        /// follow it in the row.
        /// </summary>
        protected AutoscanCheckCardBase RequirementCard1;
        protected AutoscanCheckCardBase RequirementCard2;
        protected AutoscanCheckCardBase RequirementCard3;
        
        protected SimpleButton StartScanButton;
        protected SimpleButton ConnectManuallyButton;
        private UILabel connectManuallyHint;
    
        protected SimpleButton CloseButton;
        
        
        /// <summary>
        /// The horizontal gap between neighbouring cards, also used for the line width and in
        /// subclass centring.
        /// </summary>
        protected const int Gap = 24;
        private readonly Vector2 logoSize = new Vector2(238, 34);
        private readonly string card1ImagePath = "Images/Backgrounds/AutoscanCheck/cyt_step1";
        private readonly string card2ImagePath = "Images/Backgrounds/AutoscanCheck/cyt_step2";
        private readonly string card3ImagePath = "Images/Backgrounds/AutoscanCheck/cyt_step3";

        protected override void Awake()
        {
            base.Awake();
            controller = this.AddComponent<AutoscanCheckScreenController>();
        }
        
        protected override void Initialize()
        {
            base.Initialize();
            logoImage.Size = logoSize;
            
            line = Create<UIView>(transform,"line");
            line.BackgroundColor = Colors.Design3.Background.Inset;
            
            CloseButton = ButtonFactory.Design3.Create(
                transform,
                "CloseButton",
                ButtonStyles.Close.LargeDark,
                icon: Resources.Load<Sprite>("Images/Design3/MainScreen/ContentMenu/icon-close"),
                action: Close
            );
            
            CloseButton.GetAnalytics().Init("ConnectTrainer_ExitScreen", "AutoscanCheckScreen_CloseButton");
            

            ConnectTrainerHeader = LabelFactory.Design3.Create(
                transform,
                "ConnectTrainerHeader",
                TitleStyle(),
                Colors.Design3.Text.Default,
                I18n.Get("AutoscanCheckTitle")
            );

            ConnectTrainerCheckLabel = LabelFactory.Design3.Create(
                transform,
                "ConnectTrainerCheckLabel",
                SubtitleStyle(),
                Colors.Design3.Text.Muted,
                I18n.Get("AutoscanCheckScreenCheckLabelNew")
            );

            // The badge texts 1 to 3 match the cards' left-to-right order in LayoutChildren.
            RequirementCard1 = CreateCheckCard(nameof(RequirementCard1));
            RequirementCard1.Set("1", "Images/Design3/Devices/icon-yes-circle", I18n.Get("AutoscanCheckTurnOnAdapterLabel"), card1ImagePath);
            RequirementCard2 = CreateCheckCard(nameof(RequirementCard2));
            RequirementCard2.Set("2",null, I18n.Get("AutoscanCheckTurnOnTrainerLabel"), card2ImagePath);
            RequirementCard3 = CreateCheckCard(nameof(RequirementCard3));
            RequirementCard3.Set("3",null, I18n.Get("AutoscanCheckPedalTrainerLabel"), card3ImagePath);

            bottomWrapper = Create<UIView>(transform, "bottomWrapper");
            bottomWrapper.BackgroundColor = Colors.Design3.Background.Canvas;
            

            StartScanButton = ButtonFactory.Design3.Create(
                transform,
                "StartScanButton",
                ButtonStyles.Accent.Large,
                I18n.Get("AutoscanCheckStartScanButton"),
                action: controller.StartAutoscan
            );
            
            StartScanButton.GetAnalytics().Init("ConnectTrainer_StartLookingForTrainer", "AutoscanCheckScreen_StartScanButton");
            
            ConnectManuallyButton = ButtonFactory.Design3.Create(
                transform,
                "ConnectManuallyButton",
                ButtonStyles.TextButton,
                I18n.Other.Get("autoscanCheckManualScanButton",true).ToUpper(),
                action: controller.StartManualConnection
            );
            
            ConnectManuallyButton.GetAnalytics().Init("ConnectTrainer_ConnectTrainerManually", "AutoscanCheckScreen_ConnectManuallyButton");
            
            connectManuallyHint =  LabelFactory.Design3.Create(
                transform,
                "connectManuallyHint",
                LabelStyles.Text20Bold,
                Colors.Design3.Text.Muted,
                I18n.Get("AutoscanCheckManualScanLabel")
            );
            connectManuallyHint.EnableWordWrapping = true;
            
        }
        
        protected abstract LabelStyle TitleStyle();
        
        protected abstract LabelStyle SubtitleStyle();
        protected abstract void GetRequirementCardPosition();
        protected abstract float GetHeaderTrimSize();
        protected abstract void GetConnectHeaderPosition();
        protected abstract AutoscanCheckCardBase CreateCheckCard(string name);
        
        /// <summary>
        /// Desktop defaults; the mobile screen overrides all five.
        /// </summary>
        protected virtual int CardWidth => 552; 
        protected virtual float TopMargin => 152f; 
        protected virtual float SmallerSpacing => 24f; 
        protected virtual  float BiggerSpacing =>  80f; 
        protected virtual int CardHeight => 452;
        
        /// <summary>
        /// With isAdapterOn false, cards 2 and 3 and both connect buttons are disabled, while card
        /// 1 and the close button are left as they were.
        /// </summary>
        public virtual void SetState(bool isAdapterOn)
        {
            RequirementCard2.Interactable = isAdapterOn;
            RequirementCard3.Interactable= isAdapterOn;
            StartScanButton.Interactable = isAdapterOn;
            ConnectManuallyButton.Interactable = isAdapterOn;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            // Labels are trimmed first because the header positioning hooks read their sizes, the
            // mobile one in particular.
            ConnectTrainerHeader.TrimSize(GetHeaderTrimSize());
            ConnectTrainerCheckLabel.TrimSize(GetHeaderTrimSize());
            
            GetConnectHeaderPosition();

            // The subtitle always follows the header and is centred under it, whichever subclass
            // placed the header.
            ConnectTrainerCheckLabel.Top = ConnectTrainerHeader.Bottom + SmallerSpacing;
            ConnectTrainerCheckLabel.CenterX = ConnectTrainerHeader.CenterX;

            
            // Card 1 gets its width before GetRequirementCardPosition, since the desktop centring
            // reads RequirementCard1.Width.
            RequirementCard1.SetWidth(CardWidth);
            RequirementCard1.Height = CardHeight;
            
          GetRequirementCardPosition();

            RequirementCard2.SetWidth(CardWidth);
            RequirementCard2.Height = CardHeight;
            
            // Cards 2 and 3 share card 1's top and follow it left to right, with a Gap between
            // each pair.
            RequirementCard2.Top = RequirementCard1.Top;
            RequirementCard2.Left = RequirementCard1.Right + Gap;

            RequirementCard3.SetWidth(CardWidth);
            RequirementCard3.Height = CardHeight;
            
            RequirementCard3.Top = RequirementCard1.Top;
            RequirementCard3.Left = RequirementCard2.Right + Gap;
            
            // The line starts at card 1's badge centre. Badge coordinates are set relative to the
            // card, so the card's own Left and Top are added.
            line.Left = RequirementCard1.Left + RequirementCard1.IconLeft.CenterX;
            line.Top = RequirementCard1.Top + RequirementCard1.IconLeft.CenterY;
            line.Height = 2f;
            // The line runs from the first badge centre to the third. With each badge centred in
            // its card, that is two card widths plus two gaps: 2 * 552 + 2 * 24 = 1152 on desktop.
            line.Width = RequirementCard1.Width * 2 + 2 * Gap;
            
            
            CloseButton.Top = 40f;
            CloseButton.Right = Width - 40f;
            
            // The logo is vertically aligned with the close button's centre and sits 40 in from
            // the left edge, matching the button's 40 inset on the right.
            logoImage.CenterY =  CloseButton.CenterY;
            logoImage.Left = 40f;
            
            // The bottom bar is 136 high and inset 40 from the left, right and bottom edges.
            bottomWrapper.Width = Width - 80f;
            bottomWrapper.Left = 40f;
            bottomWrapper.Height = 136f;
            bottomWrapper.Bottom = Height - 40f;
   
            connectManuallyHint.TrimSize();
            // Centres the hint and the manual button as one stacked block in the bar: a 24 high
            // hint and a 48 high button put the hint (136 - 72) / 2 = 32 below the bar's top.
            connectManuallyHint.Top = bottomWrapper.Top + (bottomWrapper.Height - (connectManuallyHint.Height + ConnectManuallyButton.Height))/2;
            connectManuallyHint.Left = bottomWrapper.Left +40;
            ConnectManuallyButton.Top = connectManuallyHint.Bottom;
            ConnectManuallyButton.Left = connectManuallyHint.Left;
            
            // Start scan is vertically centred in the bar and sits 40 in from its right edge.
            StartScanButton.CenterY = bottomWrapper.CenterY;
            StartScanButton.Right = bottomWrapper.Right - 40;
        }
    }
}
