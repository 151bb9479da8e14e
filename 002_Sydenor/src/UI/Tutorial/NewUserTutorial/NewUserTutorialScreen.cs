/*
 * Shows a multi-step tutorial overlay above the current screen, one NewUserTutorialStepViewModel
 * at a time. Set stores the model and shows the first step. NextStep advances the index and calls
 * SetStep, which picks the active overlay, labels and buttons for the step's OverlayStyle,
 * rebuilds controller navigation and renames the analytics view. LayoutChildren then places those
 * views, cutting a highlight around a target view for Focused steps. After the last step the
 * screen raises CompleteTutorialClicked or FinishClicked, depending on the model's IsLast flag,
 * and leaves closing and navigation to the event handlers.
 */
#nullable enable

using System;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Dashboard.Tutorial;
using Sydenor.UI.Sys.RemoteAnalytics;
using PeldaRia.Analytics;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Tutorial.NewUserTutorial
{
    public class NewUserTutorialScreen : BaseScreen, IAddressableAnalyticView, IScaling<DashboardScaling>
    {
        private const string BackgroundGradientPath = "Images/Workouts/linear-gradient";

        private UIView inputBlockingView;

        private UIView fullOverlayView;
        /// <summary>
        /// Draws the dimmed overlay with a highlighted rectangle for Focused steps; per step,
        /// SetStep turns on only one of the three overlay views.
        /// </summary>
        private OldUserTutorialOverlayView focusOverlayView;
        private UIImage gradientOverlayView;

        private ExtendedTutorialInfoView infoView;

        /// <summary>
        /// Clear button laid over the highlighted area in Focused steps; clicking it advances like
        /// the Next button.
        /// </summary>
        private SimpleButton transparentButton;
        private SimpleButton closeTutorialButton;
        private SimpleButton completeTutorialButton;

        private UILabel titleLabel;
        private UILabel descriptionLabel;

        private UIImage backgroundImage;

        /// <summary>
        /// Raised by NextStep after the last step when the model's IsLast is false; the processor
        /// then navigates to the next screen.
        /// </summary>
        public event Action? FinishClicked;
        /// <summary>
        /// Raised after the last step when IsLast is true, and also by the explore-on-your-own
        /// button shown on Full steps.
        /// </summary>
        public event Action? CompleteTutorialClicked;

        private NewUserTutorialViewModel? mainTutorialModel;
        /// <summary>
        /// Index into mainTutorialModel.Steps; starts at 0 and is only ever incremented, once per
        /// advancing NextStep call.
        /// </summary>
        private int currentStepIndex;

        /// <summary>
        /// Null only while no model is set; otherwise Steps[currentStepIndex], which throws if
        /// Steps is null or empty.
        /// </summary>
        private NewUserTutorialStepViewModel? CurrentStep => mainTutorialModel?.Steps[currentStepIndex];

        /// <summary>
        /// Replaced in SetStep with a per-step name, so views sent after a step change carry that
        /// step's name.
        /// </summary>
        private IAddressableViewAnalyticsData analyticsData = null!;
        private IUiAnalyticsManager uiAnalyticsManager = null!;

        protected UINavigation? navigation;

        private const float InfoViewOffset = 40f;
        private const string AnalyticsViewName = "extended_tutorial";
        private const string CloseInteractionName = "close";
        private const string CompleteInteractionName = "complete";
        private const string ContinueInteractionName = "continue";

        protected override void Awake()
        {
            base.Awake();
            // Resolved in Awake, before Start, NextStep or CloseTutorial send anything through it.
            uiAnalyticsManager = Caliburn.Micro.IoC.Get<IUiAnalyticsManager>();
        }

        protected override void Initialize()
        {
            base.Initialize();
            
            Style = ScreenStyle.Overlay;
            analyticsData = new Sydenor.Backend.AnalyticsNew.Common.ViewAddressableViewAnalyticsData(AnalyticsViewName);

            inputBlockingView = UIRect.Create<UIView>(transform);
            inputBlockingView.name = nameof(inputBlockingView);

            focusOverlayView = UIRect.Create<OldUserTutorialOverlayView>(transform, "focusOverlayView");

            fullOverlayView = UIRect.Create<UIView>(transform);
            fullOverlayView.name = nameof(fullOverlayView);
            fullOverlayView.BackgroundColor = Sydenor.UI.Common.Consts.Colors.Design3.Background.OverlayDialog;
            
            gradientOverlayView = UIRect.Create<UIImage>(transform);
            gradientOverlayView.name = nameof(gradientOverlayView);
            gradientOverlayView.Sprite = Resources.Load<Sprite>(BackgroundGradientPath);
            gradientOverlayView.Color = Sydenor.UI.Common.Consts.Colors.Design3.NonContextual.DarkInkBlue.Default;
            
            infoView = UIRect.Create<ExtendedTutorialInfoView>(transform);
            infoView.name = nameof(infoView);
            // Both the info view's Next button and the transparent button advance through
            // NextStep.
            infoView.NextButton.Action += NextStep;

            transparentButton = UIRect.Create<SimpleButton>(transform);
            transparentButton.name = nameof(transparentButton);
            transparentButton.BackgroundColor = Sydenor.UI.Common.Consts.Colors.Clear;
            transparentButton.AddComponent<MouseOverPointer>();
            transparentButton.Action += NextStep;
            // Set per step in SetStep, but only the Focused style turns it on. Other styles keep
            // it off.
            transparentButton.Active = false;

            backgroundImage = UIRect.Create<UIImage>(transform);
            backgroundImage.name = nameof(backgroundImage);

            titleLabel = LabelFactory.Design3.Create(transform, nameof(titleLabel), LabelStyles.Display40,
                Sydenor.UI.Common.Consts.Colors.Design3.Text.Default);
            descriptionLabel = LabelFactory.Design3.Create(transform, nameof(descriptionLabel), LabelStyles.Text24Bold,
                Sydenor.UI.Common.Consts.Colors.Design3.Text.Muted);
            descriptionLabel.Alignment = TextAnchor.MiddleCenter;

            // Clicking this ends the tutorial through CloseTutorial rather than advancing.
            closeTutorialButton = ButtonFactory.Design3.Create(
                transform, 
                nameof(closeTutorialButton), 
                ButtonStyles.TextButton, 
                Sydenor.Backend.Translation.I18n.Get("tutorialExploreOnYourOwnButton").ToUpper(),
                null,
                false,
                CloseTutorial
            );
            // Both Full-style buttons start hidden; SetStep shows them only for Full steps.
            closeTutorialButton.Active = false;
            
            // This button calls NextStep, so from a Full step it moves on to the next step instead
            // of ending the tutorial.
            completeTutorialButton = ButtonFactory.Design3.Create(
                transform, 
                nameof(completeTutorialButton), 
                ButtonStyles.Accent.Large, 
                Sydenor.Backend.Translation.I18n.Get("tutorialTakeTheTourButton"),
                null,
                false,
                NextStep
            );
            completeTutorialButton.Active = false;
        }

        private void CloseTutorial()
        {
            uiAnalyticsManager.SendAddressableInteraction(this, CloseInteractionName);
            // Uses the same event as completing the last step, so the processor closes the screen,
            // goes to the home tab and runs the callback.
            CompleteTutorialClicked?.Invoke();
        }

        public void Set(NewUserTutorialViewModel model)
        {
            // A second call is ignored; the model and current step stay as first set.
            if (mainTutorialModel != null)
                return;

            mainTutorialModel = model;

            // Shows the first step, since currentStepIndex has not moved yet.
            SetStep(CurrentStep!);
        }

        public void NextStep()
        {
            // There are three outcomes. If a step remains, the tutorial advances. The last step of
            // a model marked IsLast ends the whole tutorial. Any other last step hands over to
            // FinishClicked. Example with 3 steps: calls at index 0 and 1 advance to 1 and 2, and
            // the call at index 2 raises an event.
            if (!IsLastStep)
            {
                currentStepIndex++;

                uiAnalyticsManager.SendAddressableInteraction(this, ContinueInteractionName);
                
                // SetStep runs before SendView, so the view is sent after analyticsData has been
                // renamed for the new step.
                SetStep(CurrentStep!);
                uiAnalyticsManager.SendView(this);
                
                return;
            }

            // Only reached on the last step, which IsLastStep can report only when
            // mainTutorialModel is set.
            if (mainTutorialModel!.IsLast)
            {
                uiAnalyticsManager.SendAddressableInteraction(this, CompleteInteractionName);
                CompleteTutorialClicked?.Invoke();
                return;
            }
            
            uiAnalyticsManager.SendAddressableInteraction(this, ContinueInteractionName);
            FinishClicked?.Invoke();
        }

        private void SetStep(NewUserTutorialStepViewModel step)
        {
            // Hide all to have clean clear state before setting up this step.
            backgroundImage.Active = false;
            titleLabel.Active = false;
            descriptionLabel.Active = false;
            closeTutorialButton.Active = false;
            completeTutorialButton.Active = false;
            transparentButton.Active = false;
            
            // Focused steps need GetHighlightedView to locate the area to highlight; the check
            // throws before any overlay is switched.
            if (step.OverlayStyle == OverlayStyle.Focused && step.GetHighlightedView == null)
                throw new ArgumentNullException($"In order to use {OverlayStyle.Focused} you need to provide {nameof(NewUserTutorialStepViewModel.GetHighlightedView)}");
            
            switch (step.OverlayStyle)
            {
                case OverlayStyle.Full:
                    focusOverlayView.Active = false;
                    gradientOverlayView.Active = false;
                    fullOverlayView.Active = true;
                    infoView.Active = false;
                    
                    backgroundImage.Active = true;
                    titleLabel.Active = true;
                    descriptionLabel.Active = true;
                    closeTutorialButton.Active = true;
                    completeTutorialButton.Active = true;

                    // The image is shown only when the step gives a path, overriding the true set
                    // just above.
                    backgroundImage.Active = !string.IsNullOrEmpty(step.BackgroundImagePath);
                    backgroundImage.Sprite = Resources.Load<Sprite>(step.BackgroundImagePath);

                    titleLabel.Text = step.Title;
                    titleLabel.TrimSize();
                    
                    descriptionLabel.Text = step.Description;
                    descriptionLabel.TrimSize(960);
                    
                    break;
                case OverlayStyle.Focused:
                    focusOverlayView.Active = true;
                    gradientOverlayView.Active = false;
                    fullOverlayView.Active = false;
                    infoView.Active = true;

                    // The transparent click area is on unless the step lists FakeButton in Hide.
                    transparentButton.Active = !step.Hide.Contains(HideView.FakeButton);

                    break;
                case OverlayStyle.Gradient:
                    focusOverlayView.Active = false;
                    gradientOverlayView.Active = true;
                    fullOverlayView.Active = false;
                    infoView.Active = true;
                    break;
            }
            
            // CurrentStep is the same step passed in, since both callers pass CurrentStep; the
            // info view is filled even on Full steps, where it stays hidden.
            infoView.Set(CurrentStep!);
            
            UpdateNavigation();

            analyticsData = new Sydenor.Backend.AnalyticsNew.Common.ViewAddressableViewAnalyticsData("extended_tutorial_" + step.Name);
            // Views are positioned only in LayoutChildren, so every step change flags a new
            // layout.
            NeedsLayoutChildren = true;
        }

        protected override void Start()
        {
            base.Start();
            uiAnalyticsManager.SendView(this);
        }

        protected void UpdateNavigation()
        {
            // Skipped while no navigation is attached or no model is set.
            if (navigation == null)
                return;

            if (CurrentStep == null)
                return;

            // Old nodes are cleared so only the current step's buttons can be selected.
            navigation.Deselect();
            navigation.Clear();

            switch (CurrentStep.OverlayStyle)
            {
                case OverlayStyle.Full:
                    // Full steps link the two buttons left and right of each other, with the
                    // take-the-tour button selected first.
                    var actionNode = navigation.Add(completeTutorialButton.ButtonComponent);
                    var resetNode = navigation.Add(closeTutorialButton.ButtonComponent);
                    actionNode.Left(resetNode);
                    resetNode.Right(actionNode);
                    navigation.Default = actionNode;
                    break;
                case OverlayStyle.Gradient:
                    var nextNode = navigation.Add(infoView.NextButton.ButtonComponent);
                    navigation.Default = nextNode;
                    break;
                case OverlayStyle.Focused:
                    // When the Next button is hidden, the transparent button over the highlight
                    // becomes the only selectable node.
                    if (infoView.NextButton.Hidden)
                    {
                        var fakeButtonNode = navigation.Add(transparentButton.ButtonComponent);
                        navigation.Default = fakeButtonNode;
                    }
                    else
                    {
                        var node = navigation.Add(infoView.NextButton.ButtonComponent);
                        navigation.Default = node;
                    }
                    break;
            }

            navigation.UpdateTopology();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            inputBlockingView.Size = Size;

            // Screens under 800 high use wider info views and tighter margins throughout.
            var smallScreen = Height < 800f;
            
            fullOverlayView.Size = Size;
            gradientOverlayView.Size = Size;
            focusOverlayView.Size = Size;

            switch (CurrentStep!.OverlayStyle)
            {
                case OverlayStyle.Gradient:
                    // Example: on a 1920 by 1080 screen the info view is 1152 wide, centered, with
                    // its bottom at 1040, 40 above the screen's bottom edge.
                    infoView.Width = Width * (smallScreen ? 0.8f : 0.6f);
                    infoView.SetPreferredHeight();
                    infoView.CenterX = Width / 2f;
                    infoView.Bottom = Height - InfoViewOffset;
                    break;
                case OverlayStyle.Focused:
                    // The last step uses the info view's own size; other steps take 40 percent of
                    // the width, or 60 percent on small screens.
                    if (IsLastStep)
                        infoView.SetLastStepPrefferedSize();
                    else
                    {
                        infoView.Width = Width * (smallScreen ? 0.6f : 0.4f);
                        infoView.SetPreferredHeight();
                    }

                    if (CurrentStep.GetHighlightedView != null)
                    {
                        var focusViewTuple = CurrentStep.GetHighlightedView();

                        // The target may not exist yet; the layout flag is set again and the
                        // highlight placement is skipped, so a later pass can try again.
                        if (focusViewTuple.Item1 == null && focusViewTuple.Item2 == null)
                        {
                            log.Warn("Highlighted view in tutorial is null, skipping layout. Step {TutorialStep}", CurrentStep.Name);
                            NeedsLayoutChildren = true;
                            return;
                        }
                        
                        Rect focusedRect;
                        // A UIView target is used before the VisualElement; its on-screen position
                        // is taken when available, otherwise its own Position.
                        if (focusViewTuple.Item1 != null)
                        {
                            var viewScreenPosition = focusViewTuple.Item1.TryGetPositionOnScreen(out var pos, out _) ? pos : focusViewTuple.Item1.Position;
                            focusedRect = new Rect(viewScreenPosition, focusViewTuple.Item1.Size);
                        }
                        else
                            focusedRect = focusViewTuple.Item2!.worldBound;

                        // OutlineSize 200 and Outset 100 grow the highlight by 100 on each side: a
                        // 300 by 60 target at (200, 100) becomes a 500 by 260 rectangle at (100,
                        // 0), with corner size ceil(60 / 2 + 100) = 130.
                        focusOverlayView.OutlineSize = 200;
                        focusOverlayView.Outset = new Vector2(100f, 100f);
                        focusOverlayView.Set(focusedRect);
                        transparentButton.Size = focusedRect.size;
                        transparentButton.RectTransform.pivot = new Vector2(0, 1);
                        transparentButton.Position = focusedRect.position;
                        // The transparent button is clickable only while the info view's Next
                        // button is inactive, so clicking the highlight advances only when there
                        // is no Next button to use.
                        transparentButton.Interactable = !infoView.NextButton.Active;
                        
                        // The info view is placed against the button's bounds, which match the
                        // target rect without its outset.
                        InfoViewPosition(transparentButton);
                    }

                    break;
                case OverlayStyle.Full:
                    // The two Full buttons sit 12 on either side of the center, 24 apart, and the
                    // description, title and image stack upward from them.
                    closeTutorialButton.Right = Width / 2f - 12f;
                    completeTutorialButton.Left = Width / 2f + 12f;
                    completeTutorialButton.Bottom = Height - (smallScreen ? 35 : 84);
                    closeTutorialButton.CenterY = completeTutorialButton.CenterY;

                    descriptionLabel.TrimSize(960);
                    descriptionLabel.CenterX = Width / 2f;
                    descriptionLabel.Bottom = closeTutorialButton.Top - (smallScreen ? 24 : 48);
                    
                    titleLabel.TrimSize();
                    titleLabel.CenterX = Width / 2f;
                    titleLabel.Bottom = descriptionLabel.Top - 38f;

                    // The image keeps a 940:560 ratio, and its height is the smaller of 55 percent
                    // of the screen height and the space above the title minus 24. Example: height
                    // 1080 with the title top at 700 gives min(594, 676) = 594, a scale of about
                    // 1.06 and a width of about 997.
                    float maxHeight = Mathf.Min(Height * 0.55f, titleLabel.Top - 24f);
                    var scale = maxHeight / 560f;

                    backgroundImage.Size = new Vector2(940f * scale, maxHeight);
                    backgroundImage.CenterX = Width / 2f;
                    backgroundImage.Bottom = titleLabel.Top - (smallScreen ? 24 : 48);
                    break;
            }
        }

        /// <summary>
        /// Places the info view beside the focused view according to the step's PointerLocation,
        /// then keeps it within the screen.
        /// </summary>
        private void InfoViewPosition(UIView focusedView)
        {
            switch (CurrentStep!.PointerLocation)
            {
                case PointerLocation.Bottom:
                    infoView.Top = focusedView.Bottom;
                    infoView.Right = focusedView.Left;
                    break;
                case PointerLocation.Top:
                    infoView.Top = focusedView.Bottom + 80;
                    infoView.Left = focusedView.Left;
                    break;
                case PointerLocation.Left:
                    infoView.CenterY = focusedView.CenterY;
                    infoView.Left = focusedView.Right + InfoViewOffset;
                    break;
                case PointerLocation.Right:
                    infoView.CenterY = focusedView.CenterY;
                    infoView.Right = focusedView.Left - InfoViewOffset;
                    break;
                case PointerLocation.BottomLeft:
                    infoView.Top = focusedView.Top - InfoViewOffset;
                    infoView.Left = focusedView.Right + InfoViewOffset;
                    break;
                case PointerLocation.BottomRight:
                    infoView.Top = focusedView.Top - InfoViewOffset;
                    infoView.Right = focusedView.Left - InfoViewOffset;
                    break;
                case PointerLocation.TopLeft:
                    infoView.Top = focusedView.Bottom + InfoViewOffset;
                    infoView.Left = focusedView.Right + InfoViewOffset;
                    break;
                case PointerLocation.TopRight:
                    infoView.Top = focusedView.Bottom + InfoViewOffset;
                    infoView.Right = focusedView.Left - InfoViewOffset;
                    break;
            }

            // Clamping runs after placement, so an info view pushed past an edge is pulled back to
            // it.
            infoView.Top = Mathf.Max(infoView.Top, 0f);
            infoView.Bottom = Mathf.Min(infoView.Bottom, Height);
            infoView.Left = Mathf.Max(infoView.Left, 0f);
            infoView.Right = Mathf.Min(infoView.Right, Width);
        }

        /// <summary>
        /// False while no model is set, because comparing with a null count never matches; with an
        /// empty list it is never true.
        /// </summary>
        private bool IsLastStep => currentStepIndex == mainTutorialModel?.Steps?.Count - 1;
        
        /// <summary>
        /// Returns whatever Initialize or SetStep last stored.
        /// </summary>
        public IAddressableViewAnalyticsData AnalyticPath => analyticsData;
    }
}
