/*
 * Shows the currently active route climb: its name, a category icon, remaining distance, climb and
 * grade, an ETA, a progress bar and an outline of the profile detail range. Init subscribes to the
 * controller's start, update and end events. A start fills the fields and may show the widget, an
 * update refreshes the fields or hides the widget when the climb is null, and an end hides it. The
 * widget is visible only when the customization setting allows it, it is not suppressed, and a
 * climb is active. The range outline is drawn on demand from ProfileDetailRange and is marked for
 * repaint on each progress update.
 */
using System;
using NLog;
using Sydenor.Backend.Route.RouteClimbs.Model;
using Sydenor.Backend.Training.Customization;
using Sydenor.UI.Training.Climbs;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Customization;
using Sydenor.UI.UIToolkit.Training.RouteClimbs;
using UnityEngine;
using UnityEngine.UIElements;
using Graphics = UnityEngine.Graphics;

namespace Sydenor.UI.UIToolkit.Training.RouteClimbs
{
    public class RouteClimbWidget : UitkTemplateScript, ITrainingScreenWidget, ICustomizableAffected
    {
        private RouteClimbsController climbController;

        private readonly Label title;
        private readonly VisualElement icon;
        
        private readonly Label remainingDistance;
        private readonly Label remainingClimb;
        private readonly Label remainingGrade;
        private readonly Label eta;
        private readonly LottieImage etaCalcAnim;

        private readonly ProgressBar progressBar;
        private readonly Label progress;
        private readonly VisualElement currentRange;

        private bool widgetSuppressed;
        private IRideScreenCustomizationManager customizationManager;
        private RideScreenVariant rideScreenVariant;

        /// <summary>
        /// Set by the owner. Start and end are compared with the climb's start and end distances,
        /// so they must use the same unit. When this is null, no range outline is drawn.
        /// </summary>
        public Func<(float start, float end)> ProfileDetailRange;

        /// <summary>
        /// This is false until a manager is stored, which includes when Init received a null
        /// controller.
        /// </summary>
        private bool RouteClimbWidgetAllowed => customizationManager?.GetRouteClimbsWidget(rideScreenVariant).RouteClimbsVisibility ?? false;

        /// <summary>
        /// Setting this value re-evaluates visibility at once, using whether the controller
        /// currently has an active climb.
        /// </summary>
        public bool SuppressWidget
        {
            get => widgetSuppressed;
            set
            {
                widgetSuppressed = value;
                UpdateWidgetVisibility(climbController?.ActiveClimb!=null);
            } 
        }

        public RouteClimbWidget(VisualElement root) : base(root)
        {
            var climbInfo = root.AssertQ("ClimbInfo");
            title = climbInfo.AssertQ<Label>("Title");
            icon = climbInfo.AssertQ("Icon");

            remainingDistance = root.AssertQ("RemainingDistance").AssertQ<Label>("Value");
            remainingClimb = root.AssertQ("RemainingClimb").AssertQ<Label>("Value");
            remainingGrade = root.AssertQ("RemainingGrade").AssertQ<Label>("Value");
            eta = root.AssertQ("Eta").AssertQ<Label>("Value");
            etaCalcAnim = root.AssertQ("Eta").AssertQ<LottieImage>("CalculatingAnimation");

            progressBar = root.AssertQ<ProgressBar>("ProgressBar");
            progress = progressBar.AssertQ<Label>("ClimbProgress");

            currentRange = progressBar.AssertQ("CurrentRange");
            currentRange.generateVisualContent = RenderCurrentRange;

            SetWidgetVisibility(false);
        }

        public void Init(RouteClimbsController routeClimbsController, IRideScreenCustomizationManager manager, RideScreenVariant variant)
        {
            // With a null controller, the widget is hidden and subscribes to nothing. The manager
            // also stays null, so later visibility checks keep it hidden.
            if (routeClimbsController == null)
            {
                SetDisplay(false);
                return;
            }
            
            rideScreenVariant = variant;
            customizationManager = manager;
            climbController = routeClimbsController;
            climbController.OnClimbStarted += OnStart;
            climbController.OnClimbEnded += OnFinished;
            climbController.OnClimbUpdate += OnUpdate;
            SetWidgetVisibility(false);
        }

        protected override void OnAttach(AttachToPanelEvent a)
        {
            base.OnAttach(a);
            // Registers on the panel's visual tree, so the compact class follows the height of the
            // whole panel, not the height of this widget.
            Root.panel?.visualTree?.RegisterCallback<GeometryChangedEvent>(RootGeometryChanged);
        }

        private void OnStart(RouteClimb climb, RouteClimbsController.ClimbRemainingData remainingData)
        {
            title.text = climb.Name;
            icon.style.backgroundImage = Background.FromTexture2D(RouteClimbsResources.GetIcon(climb.ClimbCategory));
            SetProgressInfo(remainingData);

            // The widget is shown only if it is also allowed and not suppressed.
            UpdateWidgetVisibility(true);
        }
        
        private void OnUpdate(RouteClimb climb, RouteClimbsController.ClimbRemainingData remainingData)
        {
            if (climb == null)
            {
                // A null climb hides the widget directly, without checking the customization
                // setting.
                SetWidgetVisibility(false);
                return;
            }
            SetProgressInfo(remainingData);
        }
        
        private void SetProgressInfo(RouteClimbsController.ClimbRemainingData remainingData)
        {
            progress.text = Backend.Utils.Units.FormatDistance(remainingData.DistanceDone, UnitSystem);
            // Progress is scaled by 100. For example, 0.42 gives a bar value of 42.
            progressBar.SetValueWithoutNotify(remainingData.Progress * 100f);
            remainingDistance.text = Backend.Utils.Units.FormatDistance(remainingData.RemainingDistance, UnitSystem);
            remainingClimb.text = Backend.Utils.Units.FormatClimb(remainingData.RemainingElevation, UnitSystem);
            remainingGrade.text = Backend.Utils.Units.FormatSlope(remainingData.RemainingAverageGrade);
            // The calculating animation replaces the ETA when the value is null, negative,
            // float.MaxValue or at least 36000 seconds (ten hours). For example, 40000 seconds
            // shows the animation, and 3725 seconds shows "1h 2m".
            if (remainingData.Eta is null or < 0 or float.MaxValue or >= 3600*10)
            {
                eta.SetDisplay(false);
                etaCalcAnim.SetDisplay(true);
            }
            else
            {
                eta.text = FormatEta(TimeSpan.FromSeconds(remainingData.Eta.Value));
                eta.SetDisplay(true);
                etaCalcAnim.SetDisplay(false);
            }
            // Requests a redraw of the range outline so it is drawn again after each update.
            currentRange.MarkDirtyRepaint();
        }
        
        /// <summary>
        /// The completion flag, time and W/kg are ignored; any end of a climb hides the widget.
        /// </summary>
        private void OnFinished(bool completed, float time, float wkg)
        {
            SetWidgetVisibility(false);
        }

        private void RenderCurrentRange(MeshGenerationContext mgc)
        {
            // Nothing is drawn before layout, and nothing is drawn without an active climb or a
            // valid range.
            if (!mgc.visualElement.IsLayouted())
                return;
            
            var climb = climbController.ActiveClimb;
            if (climb == null)
                return;

            var profileSettings = ProfileDetailRange?.Invoke();
            if (profileSettings is not { end: var end, start: var start } || end <= start || float.IsNaN(start) || float.IsNaN(end))
                return;

            // Maps the range onto the climb and clamps it to 0..1. For example, a climb from 1000
            // to 3000 m with a range of 1500 to 2500 gives 0.25 to 0.75. On a 200 px wide rect,
            // that puts the outline 50 to 150 px from its left edge.
            var climbStart = Mathf.Clamp01((float)((start - climb.StartPointDistanceMeters) / (climb.EndPointDistanceMeters - climb.StartPointDistanceMeters)));
            var climbEnd = Mathf.Clamp01((float)((end - climb.StartPointDistanceMeters) / (climb.EndPointDistanceMeters - climb.StartPointDistanceMeters)));
            
            var rect = mgc.visualElement.contentRect;
            var startX = rect.xMin + rect.width * climbStart;
            var endX = rect.xMin + rect.width * climbEnd;
            
            // Ranges narrower than 16 px are not drawn.
            if (endX - startX < 16)
                return;
            
            var p = mgc.painter2D;
            
            p.strokeColor = Color.white;
            p.lineWidth = 2;
            // The path goes down the left side, along the bottom and up the right side, leaving
            // the top open.
            p.BeginPath();
            p.MoveTo(new Vector2(startX, rect.yMin));
            p.LineTo(new Vector2(startX, rect.yMax));
            p.LineTo(new Vector2(endX,   rect.yMax));
            p.LineTo(new Vector2(endX,   rect.yMin));
            
            p.Stroke();
        }

        private void UpdateWidgetVisibility(bool climbActive) => SetWidgetVisibility(RouteClimbWidgetAllowed && !widgetSuppressed && climbActive);

        private void SetWidgetVisibility(bool visible) => SetDisplay(visible);

        /// <summary>
        /// Below one hour the format is minutes and seconds, for example 125 s gives "2m 5s". From
        /// one hour up, it is whole hours and minutes, for example 3725 s gives "1h 2m".
        /// </summary>
        string FormatEta(TimeSpan eta) => eta.TotalHours >= 1 ? $"{Math.Floor(eta.TotalHours)}h {eta.Minutes}m" : $"{eta.Minutes}m {eta.Seconds}s";

        private void RootGeometryChanged(GeometryChangedEvent evt)
        {
            // A NaN height or a height under 10 is ignored and leaves the compact class unchanged.
            var height = (evt.target as VisualElement)?.contentRect.height ?? 0;
            if (float.IsNaN(height) || height < 10)
                return;
            
            // Heights below 900 add the compact class. For example, 720 is compact and 1080 is
            // not.
            Root.EnableInClassList("compact", height < 900);
        }

        /// <summary>
        /// Re-checks visibility when the ride screen customization changes.
        /// </summary>
        void ICustomizableAffected.OnCustomizeUpdate() => UpdateWidgetVisibility(climbController?.ActiveClimb!=null);
    }
}
