/*
 * Provides the shared frame of the current-values panels: a 200 by 80 black clickable box, a
 * connect-trainer overlay, the cadence label, and a braking strip. The strip slides out and
 * changes colour as braking approaches, runs and ends. Value labels are kept in a map keyed by
 * attribute, so UpdateValue sets visibility and text for whatever labels a subclass registered and
 * ignores the rest. Awake attaches the CurrentValuesViewController, which later calls SetUnits,
 * ShowConnectButton and UpdateValue on a timer and UpdateBraking every frame. The strip's
 * animation state lives in lastBrakingPosition, which moves between the hidden and shown positions
 * at a fixed rate per second.
 */
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Device;
using PeldaRia.UI;
using PeldaRia.Utils.Drawing;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;
using System;
using System.Collections.Generic;
using Sydenor.Backend.Training.Physics;
using Sydenor.UI.Common.CurrentValues;
using Sydenor.UI.Common.Factories;
using TMPro;
using UnityEngine;
using Graphics2DUtils = PeldaRia.Utils.Drawing.Graphics2DUtils;

namespace Sydenor.UI.Common.CurrentValues
{
    public abstract class CurrentValuesViewBase : UIButton
    {
        private const int ViewWidth = 200;
        private const int ViewHeight = 80;

        /// <summary>
        /// Current slide position of the braking strip, kept between hiddenBrakingPosition and
        /// showBrakingPosition. The extension size is their difference (35 - 10 = 25), so stepping
        /// by deltaTime times 25 takes one second for a full slide. (position - 10) / 25 gives the
        /// 0 to 1 fade factor used for colours.
        /// </summary>
        private float lastBrakingPosition = 10;
        private const float hiddenBrakingPosition = 10;
        private const float showBrakingPosition = 35;
        private const float brakingExtensionSize = 25;

        protected const string AssetsPathFormat = "Images/Icons/{0}";
        protected const string HeartIcon = "icon-heart";

        protected UILabel heartRateLabel;
        protected UILabel heartRateZoneLabel;
        protected UIImage heartRateIcon;
        protected UIView connectTrainerOverlay;
        protected UILabel cadenceLabel;
        protected UIImage cadenceIcon;

        protected UIView BrakingBackGround;
        protected UIRawImage BrakingProgress;
        protected UILabel BrakingProgressLabel;
        private Texture2D warmUpBrakingTexture;
        private Texture2D coolDownBrakingTexture;
        protected UnitSystem unitSystem;
        /// <summary>
        /// Maps each attribute to the label that shows it. Subclasses add their own entries in
        /// Initialize, and UpdateValue ignores any attribute without an entry.
        /// </summary>
        protected readonly Dictionary<UiSydenorAttribute, UILabel> deviceSourceViews = new Dictionary<UiSydenorAttribute, UILabel>();
        /// <summary>
        /// Braking event handled in the previous UpdateBraking call, so one-off setup runs only
        /// when the event changes.
        /// </summary>
        private BrakingEstimator.BrakingEvent displayedBrakingEvent;

        public CurrentValuesViewController Controller { get; set; }
        public UIButton ConnectTrainerButton { get; private set; }
        public Action ConnectTrainerAction { private get; set; }

        protected override void Awake()
        {
            base.Awake();
            // The controller finds this view again in its Start with GetComponent, so both must
            // live on the same object.
            Controller = this.AddComponent<CurrentValuesViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            Size = new Vector2(ViewWidth, ViewHeight);
            BackgroundColor = Colors.Black;
            SetCornerRadius(16);

            // The whole panel is the click target. The connect button below is non-interactable
            // and not a raycast target, so a click anywhere runs ConnectTrainerAction if one is
            // set.
            OnClick.AddListener(() => { ConnectTrainerAction?.Invoke(); });

            // Created before the value labels, so a subclass has to move it to the last sibling to
            // keep it drawn above them.
            connectTrainerOverlay = UIRect.Create<UIView>(transform, nameof(connectTrainerOverlay));
            connectTrainerOverlay.Size = Size;
            connectTrainerOverlay.BackgroundColor = Colors.Black80;
            connectTrainerOverlay.SetCornerRadius(16);

            ConnectTrainerButton = ButtonFactory.CreateOrange(connectTrainerOverlay.transform, I18n.Other.Get("connectTrainerButton"), size: ButtonSize.Plain, style: ButtonStyle.Plain);
            ConnectTrainerButton.name = nameof(ConnectTrainerButton);
            ConnectTrainerButton.ButtonComponent.interactable = false;
            ConnectTrainerButton.RaycastTarget = false;

            cadenceLabel = LabelFactory.Create(transform, null, 18, FontTypeFace.Monospaced);
            cadenceLabel.name = nameof(cadenceLabel);
            cadenceLabel.Color = Colors.White;
            cadenceLabel.Size = new Vector2(35, 22);
            cadenceLabel.Alignment = TextAnchor.MiddleRight;
            deviceSourceViews.Add(UiSydenorAttribute.Cadence, cadenceLabel);

            this.AddComponent<MouseOverPointer>();
            InitializeBrakingView();
        }

        /// <summary>
        /// Creates the braking strip: a rounded black background one unit narrower than the view
        /// that masks its children, a progress bar using one of two 100 by 1 gradient textures, and
        /// a text label. The bar starts clear, so nothing shows until a braking update raises its
        /// alpha.
        /// </summary>
        private void InitializeBrakingView()
        {
            BrakingBackGround = UIRect.Create<UIView>(transform, nameof(BrakingBackGround));
            BrakingBackGround.SetCornerRadius(16);
            BrakingBackGround.BackgroundColor = Color.black;
            BrakingBackGround.Size = Size - Vector2.right;
            BrakingBackGround.MaskChildren = true;

            BrakingProgress = UIRect.Create<UIRawImage>(BrakingBackGround.transform, nameof(BrakingProgress));
            warmUpBrakingTexture = Graphics2DUtils.CreateHorizontalLinearGradientTexture(100, 1, redHotBrakingGradient);
            coolDownBrakingTexture = Graphics2DUtils.CreateHorizontalLinearGradientTexture(100, 1, greyCoolBrakingGradient);
            BrakingProgress.Texture = warmUpBrakingTexture;
            BrakingProgress.Color = Color.clear;
            BrakingProgress.Size = BrakingBackGround.Size;
            BrakingProgress.Layout(null, null, null, null, 0.5f, 0);

            BrakingProgressLabel = LabelFactory.Create(BrakingBackGround.transform, null, 14, FontTypeFace.Proportional);
            BrakingProgressLabel.Layout(null, 1, null, null, 10, null, null, brakingExtensionSize);
            BrakingProgressLabel.name = "BrakingProgressLabel";
            BrakingProgressLabel.Color = Colors.White;
            BrakingProgressLabel.Size = new Vector2(BrakingBackGround.Size.x, 20);
            BrakingProgressLabel.Alignment = TextAnchor.MiddleLeft;
        }

        public UIView GetBrakingView()
        {
            return BrakingBackGround;
        }

        /// <summary>
        /// Reapplies the placements from InitializeBrakingView, with the background at the current
        /// lastBrakingPosition, so a relaid-out strip returns to its animated state.
        /// </summary>
        public void LayoutBrakingView()
        {
            BrakingProgress.Layout(null, null, null, null, 0.5f, 0);
            BrakingProgressLabel.Layout(null, 1, null, null, 10, null, null, brakingExtensionSize);
            BrakingBackGround.Layout(null, null, null, null, 10.5f, lastBrakingPosition);
        }
        
        /// <summary>
        /// Returns quietly when no label is registered for the attribute, for example Distance. The
        /// heart-rate and cadence icons follow support for HeartRateZone and Cadence. The two zone
        /// labels are hidden for a NaN value, while other labels follow support. NaN shows N/A;
        /// anything else is formatted with the stored unit system.
        /// </summary>
        public virtual void UpdateValue(UiSydenorAttribute attribute, double value, bool support)
        {
            var label = GetDeviceSourceView(attribute);
            if (label == null)
            {
                return;
            }

            if (attribute == UiSydenorAttribute.HeartRateZone)
            {
                heartRateIcon.Active = support;
            }
            else if (attribute == UiSydenorAttribute.Cadence)
            {
                cadenceIcon.Active = support;
            }

            if (attribute == UiSydenorAttribute.HeartRateZone)
            {
                label.Active = !double.IsNaN(value);
            }
            else if (attribute == UiSydenorAttribute.PowerZone)
            {
                label.Active = !double.IsNaN(value);
            }
            else
            {
                label.Active = support;
            }

            label.Text = double.IsNaN(value) ? "N/A" : attribute.FormatAttributeValue(value, unitSystem);
        }

        /// <summary>
        /// Drives the warning phase each frame. With more than 5 seconds left, the strip retracts
        /// toward the hidden position. At 5 or less, it slides out and the countdown text and grey
        /// bar appear. The bar stays empty until 4 seconds remain and then fills linearly: a
        /// countdown of 2.3 gives a width of (4 - 2.3) / 4 = 0.425 of the background, with the text
        /// rounded up to 3s.
        /// </summary>
        public void WarnBraking(float countdown)
        {
            if (countdown > 5)
            {
                // Mathf.Max clamps exactly onto hiddenBrakingPosition, so this float equality
                // reliably stops the retraction once it has finished.
                if (lastBrakingPosition != hiddenBrakingPosition)
                {
                    lastBrakingPosition = Mathf.Max(hiddenBrakingPosition, lastBrakingPosition - Time.deltaTime * brakingExtensionSize);

                    var transition = (lastBrakingPosition - hiddenBrakingPosition) / brakingExtensionSize;
                    BrakingBackGround.BackgroundColor = Color.Lerp(Color.black, EndBrakingColor, transition);
                    BrakingProgress.Color = Color.Lerp(Color.clear, Color.white, transition);
                    BrakingProgressLabel.Color = Color.Lerp(Color.clear, Color.white, transition);
                    BrakingBackGround.Layout(null, null, null, null, 10.5f, lastBrakingPosition);
                }
            }
            else
            {
                lastBrakingPosition = Mathf.Min(lastBrakingPosition + Time.deltaTime * brakingExtensionSize, showBrakingPosition);
                var transition = (lastBrakingPosition - hiddenBrakingPosition) / brakingExtensionSize;

                BrakingBackGround.Layout(null, null, null, null, 10.5f, lastBrakingPosition);
                // At transition 1 (fully out) the colour is PrepareBrakingColor; at 0 it is black.
                BrakingBackGround.BackgroundColor = Color.Lerp(PrepareBrakingColor, Color.black, 1 - transition);

                BrakingProgressLabel.Text = $"{I18n.Other.Get("brakingIn")} {Mathf.CeilToInt(countdown)}s";
                BrakingProgressLabel.Color = Color.Lerp(Color.clear, Color.white, transition);

                BrakingProgress.Color = Color.Lerp(Color.clear, Color.white, transition);
                var width = Mathf.Clamp01((4 - countdown) / 4);
                BrakingProgress.Size = new Vector2(BrakingBackGround.Size.x * width, BrakingBackGround.Size.y);
                BrakingProgress.Texture = coolDownBrakingTexture;
            }
        }

        /// <summary>
        /// Called once when braking starts. It sets the label and bar to full opacity, applies the
        /// red gradient texture, and gives the bar zero size until EndBraking widens it. It does
        /// not move the strip, which stays where the warning phase left it.
        /// </summary>
        public void SetBraking()
        {
            BrakingProgressLabel.Color = Color.white;
            BrakingProgress.Color = Color.white;
            BrakingProgress.Texture = warmUpBrakingTexture;
            BrakingProgress.Size = Vector2.zero;
            BrakingBackGround.BackgroundColor = ActiveBrakingColor;
            BrakingProgressLabel.Text = I18n.Other.Get("braking");
        }

        /// <summary>
        /// Sizes the bar by the time left out of 5 seconds: a countdown of 5 fills the background,
        /// 2.5 fills half, and 0 empties it.
        /// </summary>
        public void EndBraking(float countdown)
        {
            BrakingBackGround.BackgroundColor = EndBrakingColor;
            BrakingProgressLabel.Text = $"{I18n.Other.Get("brakingEnds")} {Mathf.CeilToInt(countdown)}s";
            var width = countdown / 5;
            BrakingProgress.Size = new Vector2(BrakingBackGround.Size.x * width, BrakingBackGround.Size.y);
        }

        /// <summary>
        /// Retracts the strip at the same rate as the retract branch of WarnBraking, fading the
        /// background toward black and the bar and label to clear. It does nothing once the hidden
        /// position is reached.
        /// </summary>
        public void EndDisappearBraking()
        {
            if (lastBrakingPosition == hiddenBrakingPosition)
            {
                return;
            }
            lastBrakingPosition = Mathf.Max(lastBrakingPosition - Time.deltaTime * brakingExtensionSize, hiddenBrakingPosition);
            var transition = (lastBrakingPosition - hiddenBrakingPosition) / brakingExtensionSize;
            BrakingBackGround.Layout(null, null, null, null, 10.5f, lastBrakingPosition);
            BrakingBackGround.BackgroundColor = Color.Lerp(Color.black, EndBrakingColor, transition);
            BrakingProgress.Color = Color.Lerp(Color.clear, Color.white, transition);
            BrakingProgressLabel.Color = Color.Lerp(Color.clear, Color.white, transition);
        }

        /// <summary>
        /// Called every frame with the rider's event and its time value. None and HasStoppedBraking
        /// both retract the strip, WillStartBraking passes the time as the warning countdown, and
        /// Braking sets its static visuals only on entry.
        /// </summary>
        public void UpdateBraking(BrakingEstimator.BrakingEvent brakingEvent, double brakingEventTime)
        {
            switch (brakingEvent)
            {
                case BrakingEstimator.BrakingEvent.None:
                    EndDisappearBraking();
                    break;
                case BrakingEstimator.BrakingEvent.WillStartBraking:
                    WarnBraking((float)brakingEventTime);
                    break;
                case BrakingEstimator.BrakingEvent.Braking:
                    if (displayedBrakingEvent != brakingEvent)
                    {
                        SetBraking();
                    }
                    break;
                case BrakingEstimator.BrakingEvent.WillStopBraking:
                    // When the stop phase is entered without a preceding Braking, this applies the
                    // colours and red texture that SetBraking would have set. The background
                    // colour still comes from EndBraking.
                    if (displayedBrakingEvent != brakingEvent && displayedBrakingEvent != BrakingEstimator.BrakingEvent.Braking)
                    {
                        BrakingProgressLabel.Color = Color.white;
                        BrakingProgress.Color = Color.white;
                        BrakingProgress.Texture = warmUpBrakingTexture;
                    }
                    EndBraking((float)brakingEventTime);
                    break;
                case BrakingEstimator.BrakingEvent.HasStoppedBraking:
                    EndDisappearBraking();
                    break;
            }
            // Recorded after the switch, so each case above compares against the previous frame's
            // event.
            displayedBrakingEvent = brakingEvent;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            ConnectTrainerButton.Layout(0.5f, 0.5f, 0.5f, 0.5f);
        }

        /// <summary>
        /// Hides or shows the whole overlay, button included. The panel's click listener stays
        /// attached either way.
        /// </summary>
        public void ShowConnectButton(bool visible = true)
        {
            connectTrainerOverlay.Hidden = !visible;
        }

        /// <summary>
        /// Returns null for an attribute with no registered label.
        /// </summary>
        protected UILabel GetDeviceSourceView(UiSydenorAttribute attribute)
        {
            return deviceSourceViews.GetValueOrDefault(attribute);
        }

        /// <summary>
        /// Only stores the system; labels pick it up the next time UpdateValue formats a value.
        /// </summary>
        public virtual void SetUnits(UnitSystem unitSystem)
        {
            this.unitSystem = unitSystem;
        }
        
        protected static Color32 EndBrakingColor = new Color32(81,9,22, 255);
        protected static Color32 PrepareBrakingColor = new Color32(58, 59, 64, 255);
        protected static Color32 ActiveBrakingColor = new Color32(210, 23, 57, 255);
        /// <summary>
        /// Each gradient runs from 40% to full alpha of a single colour, giving the 100-pixel
        /// textures an opacity fade across their width.
        /// </summary>
        protected static Color[] redHotBrakingGradient = {
            new Color(0.8235294f, 0.09019608f, 0.22352941f, 0.4f), 
            new Color(0.8235294f, 0.09019608f, 0.22352941f, 1f),
        };
        protected static Color[] greyCoolBrakingGradient = {
            new Color(0.47843137f, 0.4862745f, 0.5254902f, 0.4f),
            new Color(0.47843137f, 0.4862745f, 0.5254902f, 1),
        };
    }
}
