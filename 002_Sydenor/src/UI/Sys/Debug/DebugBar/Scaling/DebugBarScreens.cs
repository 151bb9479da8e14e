/*
 * Builds a draggable debug panel that shows and changes the UI scaling of the top screen, lists
 * the screen stack with per-screen actions, and reports keyboard/controller navigation state. The
 * constructor looks up the panel's elements, wires every button, clones a fixed pool of stack rows
 * and, through reflection, gets the stack list from the ScreenStack. It then registers
 * SparseUpdate as a periodic refresh. Each refresh rewrites the scaling label, the stack rows and
 * the navigation info from the current top screen. The scaling buttons go through SetResolution,
 * which clamps the requested size to the screen's limits before writing it to the screen's
 * CanvasScaler or panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Sydenor.Backend.Challenge.Content;
using Sydenor.Backend.Common.ScreenSystem;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Event.Content;
using Sydenor.Backend.Event.Invitation.Content;
using Sydenor.Backend.Route.Content;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Sys;
using Sydenor.Backend.TrainingPlan.Content;
using Sydenor.Backend.Workout.Content;
using Sydenor.UI.Common.Content.Screens;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UIElements;
using Button = UnityEngine.UIElements.Button;

namespace Sydenor.UI.Sys.Debug.DebugBar.Scaling;

public class DebugBarScreens : UitkTemplateScript
{
    /// <summary>
    /// Largest preset: the BigPC default resolution multiplied on both axes by the XL user-scaling
    /// factor, truncated to whole pixels by the int casts.
    /// </summary>
    private Vector2Int MaxResolution
    {
        get
        {
            int x = (int)(ScalingConstants.DefaultResolutions[ScalingUtils.ScalingPlatformType.BigPC].x *
                          ScalingConstants.UserScaling[ScalingModifier.XL]);
            Vector2Int bigPcResolution = ScalingConstants.DefaultResolutions[ScalingUtils.ScalingPlatformType.BigPC];
            int y = (int)(bigPcResolution.y *
                          ScalingConstants.UserScaling[ScalingModifier.XL]);
            return new Vector2Int(x, y);
        }
    }

    /// <summary>
    /// Periodic refresh driven by RegisterUpdateFunc. When the top screen is not IScaling it
    /// returns early, so in that case the stack rows and navigation info keep their previous
    /// contents until a later tick finds an IScaling screen.
    /// </summary>
    private void SparseUpdate()
    {
        IScreen topScreen = Screens.TopScreen;
        Vector2 resolution = CurrentResolution(topScreen);
        // The resolution is read before the IScaling check; for screen kinds CurrentResolution
        // does not know it is 0x0.
        if (topScreen is not IScaling scaling)
        {
            this.scalingInfoLabel.text = "Unsupported, screen must be IScaling";
            this.scalingInfoLabel.AddToClassList("negative");
            this.scalingInfoLabel.RemoveFromClassList("muted");
            this.scalingButtonsList.SetDisplay(false);
            return;
        }
        else
        {
            this.scalingInfoLabel.text = string.Format("{0} @ {1:0}x{2:0}. {3}",
                scaling.ScalingType.Name, resolution.x, resolution.y,
                GetResolutionLimitsDescription(scaling));
            this.scalingInfoLabel.AddToClassList("muted");
            this.scalingInfoLabel.RemoveFromClassList("negative");
            this.scalingButtonsList.SetDisplay(true);
        }

        // fill stack
        List<IScreen> list = this.screenStackList.ToList<IScreen>();
        // Always walks all 20 pooled rows so that rows beyond the stack's length are hidden rather
        // than left showing stale screens.
        for (int index = 0; index < 20; ++index)
        {
            VisualElement screenElement = this.screenStack[index];
            IScreen screen = this.screenStackList.ElementAtOrDefault<IScreen>(index);
            screenElement.SetDisplay(screen != null);
            if (screen != null)
            {
                IScreenAddress screenAddress = screen is IAddressableScreen addressableScreen
                    ? addressableScreen.Address
                    : null;
                // Null when the screen has no address or its address type has no portal mapping,
                // which hides the Link button below.
                RemoteAppAction weblink = this.TryToCreateWeblink(screenAddress);
                screenElement.Q<Label>("Type").text = screen is UitkScreen ? "UITK" : "UGUI";
                screenElement.Q<Label>("Type").style.opacity = screen.Active ? 1f : 0.4f;
                // The type name is added in parentheses only when it differs from the object name,
                // e.g. "Home (type DashboardScreen)".
                screenElement.Q<Label>("Name").text = screen.GetType().Name == screen.name
                    ? screen.name
                    : screen.name + " (type " + screen.GetType().Name + ")";
                // A null address formats as an empty string.
                screenElement.Q<Label>("Address").text = string.Format("{0:C}", screenAddress);
                screenElement.Q<Button>("Link").SetDisplay((weblink != null));
                // The Clickable is replaced each tick instead of adding to clicked, so handlers do
                // not pile up. The lambdas capture this iteration's screen and weblink.
                screenElement.Q<Button>("Link").clickable = new Clickable(() => weblink?.Process());
                // The first entry cannot be closed from here.
                screenElement.Q<Button>("Close").SetEnabled((index > 0));
                screenElement.Q<Button>("Close").clickable = new Clickable(() =>
                    UIController.Instance.ScreenStack.Remove(screen, true));
                // PopTo is disabled for the last entry in the snapshot.
                screenElement.Q<Button>("PopTo").SetEnabled((index < list.Count - 1));
                screenElement.Q<Button>("PopTo").clickable =
                    new Clickable(() => UIController.Instance.ScreenStack.PopTo(screen));
            }
        }

        this.UpdateNavInfo();
    }

    /// <summary>
    /// Reports the global active navigation. SelectDefaultInNavigation instead uses the top
    /// screen's own navigation field, so the two can refer to different objects.
    /// </summary>
    private void UpdateNavInfo()
    {
        UitkScreen screen = Screens.TopScreen as UitkScreen;
        this.navigation.SetDisplay(screen != null);
        if (screen == null)
        {
            return;
        }

        UitkNavigation navigation = UitkNavigation.ActiveNavigation;
        if (navigation == null)
        {
            this.navigationSelection.text = "NO ACTIVE NAVIGATION!";
            this.navigationRectShown.SetDisplay(false);
        }
        else
        {
            NavigationHighlightRect highlight = navigation.Highlight;
            this.navigationRectShown.SetDisplay(highlight.Visible);
            if (highlight.Target == null)
            {
                this.navigationSelection.text = "no element selected!";
            }
            else
            {
                this.navigationSelection.text = "Selected: " + highlight.Target.name;
                // Appends the visual target only when the highlight is drawn on a different
                // element than the one holding the selection.
                if (highlight.VisualTarget != highlight.Target)
                    this.navigationSelection.text = this.navigationSelection.text + " (visually: " +
                                                    highlight.VisualTarget.name + ")";
            }
        }
    }

    /// <summary>
    /// Reference resolution of the top screen. For a BaseScreen it comes from the CanvasScaler on
    /// the same object, for a UitkScreen from its panel, and for anything else it is zero.
    /// </summary>
    private Vector2 CurrentResolution(IScreen screen)
    {
        switch (screen)
        {
            case BaseScreen baseScreen:
                return baseScreen.GetComponent<CanvasScaler>().referenceResolution;
            case UitkScreen uitkScreen:
                return uitkScreen.Panel.referenceResolution;
            default:
                return Vector2.zero;
        }
    }

    /// <summary>
    /// Only acts on screens implementing IScaling&lt;DashboardScaling&gt;. A missing bound falls
    /// back to the requested value, so that bound never limits. E.g. a request of 800x600 with no
    /// minimum and a 1920x1080 maximum gives min = 800x600, and the clamp keeps 800x600.
    /// </summary>
    private void SetResolution(Vector2Int resolution)
    {
        IScreen topScreen = Screens.TopScreen;
        if (!(topScreen is IScaling<DashboardScaling> scaling)) return;
        Vector2Int minimumResolution = scaling.MinimumReferenceResolution ?? resolution;
        Vector2Int maximumResolution = scaling.MaximumReferenceResolution ?? resolution;
        Vector2Int clampedResolution = new Vector2Int(
            Mathf.Clamp(resolution.x, minimumResolution.x, maximumResolution.x),
            Mathf.Clamp(resolution.y, minimumResolution.y, maximumResolution.y));
        // A screen that is neither BaseScreen nor UitkScreen is left unchanged.
        switch (topScreen)
        {
            case BaseScreen baseScreen:
                baseScreen.GetComponent<CanvasScaler>().referenceResolution = clampedResolution;
                break;
            case UitkScreen uitkScreen:
                uitkScreen.Panel.referenceResolution = clampedResolution;
                break;
        }
    }

    /// <summary>
    /// Scales the current resolution by a factor and truncates. E.g. 1366x768 × 1.1 = 1502.6x844.8,
    /// which becomes 1502x844; SetResolution then clamps it.
    /// </summary>
    private void ModifyResolution(float amount)
    {
        IScreen topScreen = Screens.TopScreen;
        if (!(topScreen is IScaling)) return;
        Vector2 resolution = this.CurrentResolution(topScreen);
        this.SetResolution(new Vector2Int((int)(resolution.x * amount), (int)(resolution.y * amount)));
    }

    public DebugBarScreens(VisualElement root) : base(root)
    {
        // Closing detaches the panel's root from its hierarchy.
        root.AssertQ<Button>("CloseButton").clicked += new Action(root.RemoveFromHierarchy);
        VisualElement scalingBox = root.AssertQ("Scaling");
        this.scalingInfoLabel = scalingBox.AssertQ<Label>("InfoLabel");
        this.scalingButtonsList = scalingBox.AssertQ("List");
        this.scalingButtonsList.AssertQ<Button>("Max").clicked += () => this.SetResolution(this.MaxResolution);
        // The L, Default and S buttons map to the BigPC, SmallPC and Phone default resolutions
        // respectively.
        this.scalingButtonsList.AssertQ<Button>("L").clicked += () => this.SetResolution(ScalingConstants.DefaultResolutions[ScalingUtils.ScalingPlatformType.BigPC]);
        this.scalingButtonsList.AssertQ<Button>("Default").clicked += () => this.SetResolution(ScalingConstants.DefaultResolutions[ScalingUtils.ScalingPlatformType.SmallPC]);
       this.scalingButtonsList.AssertQ<Button>("S").clicked += () => this.SetResolution(ScalingConstants.DefaultResolutions[ScalingUtils.ScalingPlatformType.Phone]);
        this.scalingButtonsList.AssertQ<Button>("Min").clicked += () => this.SetResolution(ScalingConstants.MinScalingReferenceResolution);
        this.scalingButtonsList.AssertQ<Button>("Plus").clicked += () => this.ModifyResolution(1.1f);
        // Minus uses the reciprocal of Plus, so one press of each returns close to the start size,
        // apart from int truncation.
        this.scalingButtonsList.AssertQ<Button>("Minus").clicked += () => this.ModifyResolution(1f / 1.1f);
        VisualElement stackBox = root.AssertQ("Stack");
        this.screenStack = stackBox.AssertQ("Screens");
        // The first child in the layout serves only as a row template. It is captured, then the
        // container is cleared and refilled with 20 clones that SparseUpdate shows or hides.
        this.screenStackItemAsset = this.screenStack[0].GetTemplate();
        this.screenStack.Clear();
        for (int index = 0; index < 20; ++index)
            this.screenStack.Add(this.screenStackItemAsset.CloneTree());
        // Reads the non-public instance property "Stack" from ScreenStack once, at construction.
        // SparseUpdate then reads whatever list this returned.
        this.screenStackList =
            typeof(ScreenStack).GetProperty("Stack", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(UIController.Instance.ScreenStack) as List<IScreen>;
        this.navigation = root.AssertQ("Navigation");
        this.navigationSelection = this.navigation.AssertQ<Label>("SelectedInfo");
        this.navigationRectShown = this.navigation.AssertQ("RectShown");
        this.navigationRescan = this.navigation.AssertQ<Button>("Rescan");
        // Rescan and SelectDefault do nothing when the top screen is not a UitkScreen.
        this.navigationRescan.clicked += new Action((() => ((Screens.TopScreen as UitkScreen))?.ReScan()));
        this.navigationSelectDefault = this.navigation.AssertQ<Button>("SelectDefault");
        this.navigationSelectDefault.clicked += new Action(this.SelectDefaultInNavigation);
        VisualElement dragger = root.AssertQ("Dragger");
        // Each drag delta is added to the root's current translate, so the panel follows the
        // pointer from wherever it was last dropped.
        dragger.AddManipulator(new CapturingPointerManipulator()
        {
            OnDrag = (_, delta) => root.style.translate = new Translate(
                    root.style.translate.value.x.value + delta.x,
                    (Length)(root.style.translate.value.y.value + delta.y))
        });
        // Refreshes every UpdateIntervalMs (500 ms). The direct call fills the panel
        // immediately instead of leaving it empty until the first tick.
        this.RegisterUpdateFunc(new Action(this.SparseUpdate), TimeSpan.FromMilliseconds(UpdateIntervalMs));
        this.SparseUpdate();
    }

    private readonly Label scalingInfoLabel;
    private readonly VisualElement scalingButtonsList;
    private readonly VisualElement screenStack;
    private readonly VisualTreeAsset screenStackItemAsset;
    /// <summary>
    /// Not readonly, but assigned only in the constructor from the reflected stack property.
    /// </summary>
    private List<IScreen> screenStackList;
    private readonly VisualElement navigation;
    private readonly Label navigationSelection;
    private readonly VisualElement navigationRectShown;
    private readonly Button navigationRescan;
    private readonly Button navigationSelectDefault;

    /// <summary>
    /// Reflection handle for UitkScreen's non-public "navigation" field, resolved once when the
    /// panel is created.
    /// </summary>
    private readonly FieldInfo screenNavigationMember = typeof(UitkScreen).GetField("navigation",
        BindingFlags.NonPublic | BindingFlags.Instance);

    private const int UpdateIntervalMs = 500;

    /// <summary>
    /// Returns null when there is no UitkScreen, or when the field holds no UitkNavigation.
    /// </summary>
    private UitkNavigation ScreenNavigation(UitkScreen screen)
    {
        if (!screen)
        {
            return null;
        }

        return screenNavigationMember.GetValue(screen) as UitkNavigation;
    }

    private void SelectDefaultInNavigation()
    {
        UitkNavigation navigation = this.ScreenNavigation(Screens.TopScreen as UitkScreen);
        if (navigation == null)
        {
            return;
        }

        // The highlight is forced visible after focusing, so the default element is shown even
        // when no highlight was displayed before.
        navigation.FocusDefault();
        navigation.Highlight.Visible = true;
    }

    /// <summary>
    /// Maps known detail-screen address types to a riders-portal URL, checking them in order; the
    /// first match wins. Invitation addresses link to the general events page without an id. Any
    /// other type returns null.
    /// </summary>
    private RemoteAppAction TryToCreateWeblink(IAddressable address)
    {
        if (address == null)
        {
            return null;
        }

        if (address is RouteDetailScreenAddress routeDetailsAddress)
        {
            return new RemoteAppAction($"{AppConfig.RidersPortalUrl}/route/{routeDetailsAddress.RouteId}");
        }

        if (address is CollectionDetailScreenAddress collectionDetailAddress)
        {
            return new RemoteAppAction(AppConfig.RidersPortalUrl + "/routes/collection/" +
                                       collectionDetailAddress.CollectionSlug);
        }

        if (address is WorkoutDetailScreenAddress workoutDetailAddress)
        {
            return new RemoteAppAction(
                $"{AppConfig.RidersPortalUrl}/workouts/{workoutDetailAddress.WorkoutId}");
        }

        if (address is TrainingPlanDetailScreenAddress trainingPlansDetailAddress)
        {
            return new RemoteAppAction(
                $"{AppConfig.RidersPortalUrl}/training-plans/{trainingPlansDetailAddress.TrainingPlanId}");
        }

        if (address is EventDetailScreenAddress eventDetailAddress)
        {
            return new RemoteAppAction(AppConfig.RidersPortalUrl + "/events/" + eventDetailAddress.EventId);
        }

        if (address is EventInvitationDetailScreenAddress)
        {
            return new RemoteAppAction(AppConfig.RidersPortalUrl + "/events");
        }

        if (address is ChallengeDetailScreenAddress challengeAddress)
        {
            return new RemoteAppAction(AppConfig.RidersPortalUrl + "/challenges/" + challengeAddress.ChallengeId);
        }

        return null;
    }

    /// <summary>
    /// Builds the suffix of the scaling label from the screen's optional bounds. It gives a range
    /// when both are set, "Minimum 800x600" when only a 800x600 minimum exists, and similarly for a
    /// maximum alone. With no bounds it returns an empty string.
    /// </summary>
    private string GetResolutionLimitsDescription(IScaling scaling)
    {
        Vector2Int? minimumReferenceResolution = scaling.MinimumReferenceResolution;
        Vector2Int? maximumReferenceResolution = scaling.MaximumReferenceResolution;
        return minimumReferenceResolution.HasValue && maximumReferenceResolution.HasValue
            ? string.Format("Clamped between {0}x{1} - {2}x{3}", minimumReferenceResolution.Value.x,
                minimumReferenceResolution.Value.y, maximumReferenceResolution.Value.x,
                maximumReferenceResolution.Value.y)
            : minimumReferenceResolution.HasValue
                ? string.Format("Minimum {0}x{1}", minimumReferenceResolution.Value.x,
                    minimumReferenceResolution.Value.y)
                : maximumReferenceResolution.HasValue
                    ? string.Format("Maximum {0}x{1}", maximumReferenceResolution.Value.x,
                        maximumReferenceResolution.Value.y)
                    : "";
    }
}
