/*
 * Runs a scripted ride tutorial as an overlay above another screen, advancing its own clock only
 * while the rider pedals. Init loads the scenario steps into a queue and fires any already due.
 * Once Play has set the started flag, Update polls the pedaling checker, which calls Play or
 * Pause; time advances only while unpaused, and TryTriggerSteps dequeues each step whose
 * appearance time has passed. Steps either show a message box, optionally with a highlight frame
 * laid over an element of the screen below, click such an element, or run a named action. Elements
 * are found by a slash-separated path of names starting from that screen's private root field. The
 * tutorial ends by a quit action, by the end dialog, or through TryQuitOnEndRide, each firing an
 * analytics event with its reason.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using global::PeldaRia.Utils.Threading;
using JetBrains.Annotations;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Tutorial.Model;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders.Checkers;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Training;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Analytics;
using Sydenor.UI.UIToolkit.Common.Dialogs;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Toasts;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.Tutorial
{
    public class TutorialScreen : UitkScreen, IScreen, IScaling<DashboardScaling>
    {
        /// <summary>
        /// Border width and padding are added together around the target, so the highlight frame
        /// sits 38 units outside the element on every side.
        /// </summary>
        private const float HighlightBorderWidth = 18F;
        private const float HighlightPadding = 20F;
        private const float FadeDurationSec = 0.5F;

        /// <summary>
        /// Read only from its head, so steps are expected in ascending appearance time; a step
        /// placed behind a later one waits until that later one is due.
        /// </summary>
        private readonly Queue<RideTutorialScenario.Step> stepsQueue = new Queue<RideTutorialScenario.Step>();

        private PedalingChecker pedalingChecker;

        private VisualElement messageRect;
        private Label messageRectTitle;
        private Label messageRectText;
        private VisualElement endBox;
        private Button endButton;

        private VisualElement elementHighlight;

        /// <summary>
        /// Appearance time of the queue head; set to zero once the queue empties, so the
        /// early-return check in TryTriggerSteps no longer skips anything.
        /// </summary>
        private float nextStepTime;
        /// <summary>
        /// Tutorial clock in seconds, advanced in Update only while started and not paused, so it
        /// counts pedaling time rather than wall time.
        /// </summary>
        private float currentTime;
        private bool tutorialStarted;
        private bool paused;

        private Action endRide;
        private RouteTrainingScreenController routeTrainingScreenController;

        int? IScreen.SortingOverride => ScreenOrder.TutorialScreen;

        public override string AnalyticName => "training-tutorial";

        public void Init(RouteTrainingScreenController controller, RideTutorialScenario scenario, Action endRideAction)
        {
            routeTrainingScreenController = controller;

            endRide = endRideAction;

            // Steps keep scenario order; resetting the clock and calling TryTriggerSteps right
            // away fires steps due at time zero before Play is called.
            scenario.Steps.ForEach(x => stepsQueue.Enqueue(x));
            currentTime = 0.0F;

            // Starting in the faded state means the first ShowMessage, which removes the class,
            // brings the box in.
            messageRect.AddToClassList("fade");
            TryTriggerSteps();
        }

        public void Play()
        {
            tutorialStarted = true;
            paused = false;
        }

        public void TryQuitOnEndRide()
        {
            // A ride ending before the tutorial started leaves this screen open and sends no
            // analytics.
            if (!tutorialStarted)
            {
                return;
            }

            if (this == null)
            {
                return;
            }

            AnalyticsExtensions.Fire(AnalyticName + "/tutorial-finish", "too-fast");

            Close();
        }

        private void Pause()
        {
            // Pausing before the start has no effect, so paused cannot become true before Play.
            if (!tutorialStarted)
            {
                return;
            }

            paused = true;
        }

        protected override void Awake()
        {
            base.Awake();

            KeepActive = true;
            IsOverlayScreen = true;

            // Pedaling resumes the tutorial and stopping pauses it; because Update polls this
            // checker only after tutorialStarted is set, the first start has to come through a
            // direct Play call.
            pedalingChecker = new PedalingChecker(Caliburn.Micro.IoC.Get<DeviceSetManager>(), TimeSpan.FromSeconds(1.0)) {
                ActivityChangedAction = pedaling =>
                {
                    if (pedaling)
                    {
                        Play();
                    }
                    else
                    {
                        Pause();
                    }
                }
            };
        }

        protected override void Update()
        {
            if (!tutorialStarted)
            {
                return;
            }

            // Polled before the paused check so that the rider starting to pedal again can unpause
            // the tutorial.
            pedalingChecker.CheckActivity();
            if (paused)
            {
                return;
            }

            currentTime += UnityEngine.Time.deltaTime;
            TryTriggerSteps();

            // The end button is hidden while the screen below is the training menu.
            IScreen secondaryScreen = Screens.GetScreen(x => x != this);
            endBox.SetDisplay(secondaryScreen is not global::Sydenor.UI.UIToolkit.Training.Menu.TrainingMenuScreen);
        }

        private void TryTriggerSteps()
        {
            // Cheap exit on most frames while the next step is not yet due.
            if (currentTime < nextStepTime)
            {
                return;
            }

            // Several steps sharing a time fire in the same frame, e.g. with steps at 2, 5 and 5
            // s, a clock of 5.1 s dequeues both 5 s steps in turn.
            while (stepsQueue.Count > 0 && stepsQueue.Peek().AppearanceTimeSec <= currentTime)
            {
                RideTutorialScenario.Step step = stepsQueue.Dequeue();
                nextStepTime = stepsQueue.Count > 0 ? (float)stepsQueue.Peek().AppearanceTimeSec : 0.0F;

                TriggerStep(step);
            }
        }

        private void TriggerStep(RideTutorialScenario.Step step)
        {
            switch (step)
            {
                case RideTutorialScenario.MessageStep messageStep:
                    ShowMessage(messageStep);
                    break;
                case RideTutorialScenario.ClickStep clickStep:
                    ClickElement(clickStep);
                    break;
                case RideTutorialScenario.ActionStep actionStep:
                    PerformAction(actionStep);
                    break;
                default:
                    Log.Error("Step type {Name} is not implemented!", step.GetType().Name);
                    break;
            }
        }

        private void ShowMessage(RideTutorialScenario.MessageStep step)
        {
            // A blank title hides the title label and drops the "title" class, which the
            // stylesheet can use to lay out the box without it.
            bool showTitle = !string.IsNullOrWhiteSpace(step.Title);
            messageRectTitle.SetDisplay(showTitle);
            messageRectTitle.text = step.Title;

            messageRectText.text = step.Text;

            messageRect.SetDisplay(true);
            messageRect.RemoveFromClassList("fade");
            messageRect.EnableInClassList("title", showTitle);

            // An unknown highlight path is logged and the message still appears, placed as a plain
            // message.
            if (!string.IsNullOrWhiteSpace(step.HighlightElement))
            {
                VisualElement element = TryToGetElement(step.HighlightElement);
                if (element == null)
                {
                    Log.Error("Message Step element target {Target} was not found", step.HighlightElement);

                    ShowMessagePlain(step);
                }
                else
                {
                    ShowMessageWithHighlight(step, element);
                }
            }
            else
            {
                ShowMessagePlain(step);
            }

            // Not awaited; the hide runs in the background and checks itself whether a newer
            // message has replaced this one.
            HideMessage(step).AsyncCall();
        }

        private void ShowMessageWithHighlight(RideTutorialScenario.MessageStep step, VisualElement element)
        {
            elementHighlight.SetDisplay(true);

            Rect elLayout = element.layout;
            // The element layout is relative to its parent, so it is converted into this screen's
            // root space; the width ratio carries any scale between the two spaces over to the
            // corner radii.
            Rect modifiedRect = element.parent.ChangeCoordinatesTo(root, elLayout);

            float sizeRatio = modifiedRect.width / elLayout.width;
            AlignHighlight(element, modifiedRect, sizeRatio);
            AlignTextBoxToHighlight(modifiedRect);
        }

        private void ShowMessagePlain(RideTutorialScenario.MessageStep step)
        {
            elementHighlight.SetDisplay(false);

            AlignTextBoxDefault();
        }

        private void AlignHighlight(VisualElement element, Rect targetRect, float sizeRatio)
        {
            elementHighlight.style.left = targetRect.xMin - HighlightPadding - HighlightBorderWidth;
            elementHighlight.style.top = targetRect.yMin - HighlightPadding - HighlightBorderWidth;
            elementHighlight.style.width = targetRect.width + (2 * HighlightPadding + 2 * HighlightBorderWidth);
            elementHighlight.style.height = targetRect.height + (2 * HighlightPadding + 2 * HighlightBorderWidth);

            // Each corner radius is scaled into root space and then grown by the 38-unit offset,
            // so the frame's curve stays parallel to the element's corner.
            elementHighlight.style.borderBottomLeftRadius = element.resolvedStyle.borderBottomLeftRadius * sizeRatio + HighlightPadding + HighlightBorderWidth;
            elementHighlight.style.borderBottomRightRadius = element.resolvedStyle.borderBottomRightRadius * sizeRatio + HighlightPadding + HighlightBorderWidth;
            elementHighlight.style.borderTopLeftRadius = element.resolvedStyle.borderTopLeftRadius * sizeRatio + HighlightPadding + HighlightBorderWidth;
            elementHighlight.style.borderTopRightRadius = element.resolvedStyle.borderTopRightRadius * sizeRatio + HighlightPadding + HighlightBorderWidth;
        }

        private void AlignTextBoxDefault()
        {
            // Without a highlight the box sits at a fixed top offset and the other three sides are
            // cleared.
            messageRect.style.top = 120.0F;
            messageRect.style.bottom = StyleKeyword.None;
            messageRect.style.left = StyleKeyword.None;
            messageRect.style.right = StyleKeyword.None;
        }

        private void AlignTextBoxToHighlight(Rect elRect)
        {
            // Free space on each side is measured outside the highlight frame, then divided by
            // root size so the sides can be compared.
            const float padding = HighlightPadding + HighlightBorderWidth;
            float topSpace = elRect.yMin - padding;
            float bottomSpace = root.contentRect.height - elRect.yMax - padding;
            float leftSpace = elRect.xMin - padding;
            float rightSpace = root.contentRect.width - elRect.xMax - padding;

            float relativeTopSpace = topSpace / root.contentRect.height;
            float relativeBottomSpace = bottomSpace / root.contentRect.height;
            float relativeLeftSpace = leftSpace / root.contentRect.width;
            float relativeRightSpace = rightSpace / root.contentRect.width;

            const float boxWidth = 560.0F;
            const float boxHeight = 180.0F;
            const float minSpace = 640.0F;

            // A side placement is used only when the two horizontal gaps differ by more than 30
            // and one exceeds 640, e.g. at a root width of 1920 an element from x 100 to 300
            // leaves 62 and 1582, so the box goes to its right with left at 300 + 38 + 16 = 354.
            if (Mathf.Abs(leftSpace - rightSpace) > 30.0F && (leftSpace > minSpace || rightSpace > minSpace))
            {
                //put the message box on the widest side
                if (relativeLeftSpace > relativeRightSpace)
                {
                    // put the message box left of the highlighted element
                    messageRect.style.right = root.contentRect.width - elRect.xMin + padding + 16.0F;
                    messageRect.style.left = StyleKeyword.None;
                }
                else
                {
                    // put the message box right of the highlighted element
                    messageRect.style.left = elRect.xMax + padding + 16.0F;
                    messageRect.style.right = StyleKeyword.None;
                }

                if (relativeTopSpace > relativeBottomSpace)
                {
                    // center the message box vertically to the highlighted element, not going bellow the screen.
                    messageRect.style.bottom = Mathf.Max(root.contentRect.height - elRect.center.y - boxHeight / 2.0F, 40);
                    messageRect.style.top = StyleKeyword.None;
                }
                else
                {
                    // center the message box vertically to the highlighted element, not going above the screen.
                    messageRect.style.top = Mathf.Max(elRect.center.y - boxHeight / 2.0F, 40);
                    messageRect.style.bottom = StyleKeyword.None;
                }

                return;
            }

            // Otherwise the box goes above or below the element, whichever side has more relative
            // room, 16 units beyond the frame.
            if (relativeTopSpace > relativeBottomSpace)
            {
                //put the message box above the element
                messageRect.style.bottom = root.contentRect.height - elRect.yMin + padding + 16.0F;
                messageRect.style.top = StyleKeyword.None;
            }
            else
            {
                //put the message box below the element
                messageRect.style.top = elRect.yMax + padding + 16.0F;
                messageRect.style.bottom = StyleKeyword.None;
            }


            if (relativeLeftSpace > relativeRightSpace)
            {
                // center the message box horizontally to the highlighted element, not going off the screen
                messageRect.style.right = Mathf.Max(root.contentRect.width - elRect.center.x - boxWidth / 2.0F, 40);
                messageRect.style.left = StyleKeyword.None;
            }
            else
            {
                // center the message box horizontally to the highlighted element, not going off the screen
                messageRect.style.left = Mathf.Max(elRect.center.x - boxWidth / 2.0F, 40);
                messageRect.style.right = StyleKeyword.None;
            }
        }

        private async Task HideMessage(RideTutorialScenario.MessageStep step)
        {
            // A duration of zero or less keeps the message until a later message or a
            // "hide-message" action replaces or hides it.
            if (step.DurationTimeSec <= 0.0)
            {
                return;
            }

            // The fade is taken out of the step's duration, e.g. 4 s waits 3.5 s, adds the fade
            // class, waits 0.5 s and then hides the box.
            await Task.Delay(TimeSpan.FromSeconds(Math.Clamp(step.DurationTimeSec - FadeDurationSec, 0.0, Single.MaxValue)));
            // Matching the text confirms the box still shows this step; if another message has
            // arrived meanwhile, this hide stops.
            if (this == null || messageRectText.text != step.Text)
            {
                return;
            }

            messageRect.AddToClassList("fade");
            await Task.Delay(TimeSpan.FromSeconds(FadeDurationSec));
            if (this == null || messageRectText.text != step.Text)
            {
                return;
            }

            messageRect.SetDisplay(false);
            elementHighlight.SetDisplay(false);
        }

        private async Task HideCurrentMessage()
        {
            // Nothing is done if no message is on screen.
            if (!messageRect.GetDisplay())
            {
                return;
            }

            messageRect.AddToClassList("fade");
            await Task.Delay(TimeSpan.FromSeconds(FadeDurationSec));
            // The display and fade class checks stop this from hiding a message that was shown
            // again during the fade.
            if (this == null || !messageRect.GetDisplay() || !messageRect.ClassListContains("fade"))
            {
                return;
            }

            messageRect.SetDisplay(false);
            elementHighlight.SetDisplay(false);
        }

        private void ClickElement(RideTutorialScenario.ClickStep step)
        {
            // Clicks only an element on the screen below, found the same way as highlight targets.
            VisualElement element = TryToGetElement(step.Target);
            if (element == null)
            {
                Log.Error("Click Step element target {Target} was not found", step.Target);
                return;
            }

            // Elements that cannot take focus, are hidden or invisible, or are buttons that are
            // not soft-enabled are logged and skipped instead of clicked.
            if (!element.focusable || !element.GetDisplay() || !element.visible || (element is Button button && !button.IsSoftEnabled()))
            {
                Log.Error("Click Step element target {Target} is not ready to be clicked", step.Target);
                return;
            }

            // The click is simulated as focus followed by a navigation submit event, sent through
            // the element's scheduler rather than inside this call.
            element.Focus();
            element.schedule.Execute(() => element.SendEvent(NavigationSubmitEvent.GetPooled())).ExecuteLater(0);
        }

        private void PerformAction(RideTutorialScenario.ActionStep step)
        {
            // Unknown action names are logged and otherwise ignored; the rider actions do nothing
            // if the controller or its tutorial riders controller is absent.
            switch (step.ActionType)
            {
                case "hide-message":
                    HideCurrentMessage().AsyncCall();
                    break;
                case "spawn-tutorial-riders":
                    routeTrainingScreenController?.TutorialRidersController?.AddTutorialRiders();
                    break;
                case "toggle-drafting-tutorial-rider":
                    routeTrainingScreenController?.TutorialRidersController?.ToggleTutorialDraftingRider();
                    break;
                case "quit-tutorial":
                    EndTutorial();
                    break;
                default:
                    Log.Error("Action Step defines action {Action} which is not implemented!", step.ActionType);
                    break;
            }
        }

        [CanBeNull]
        private VisualElement TryToGetElement(string elementPath)
        {
            // The search starts from a screen other than this one as returned by
            // Screens.GetScreen, which must be a UitkScreen.
            IScreen secondaryScreen = Screens.GetScreen(x => x != this);
            if (secondaryScreen is not UitkScreen screen)
            {
                Log.Error("Screen bellow the tutorial ({Screen}) is not a UitkScreen", secondaryScreen?.name ?? "none");
                return null;
            }

            // Empty segments are dropped, e.g. "/Menu//Button/" becomes ["Menu", "Button"], each
            // queried inside the element found for the one before.
            List<string> pathBlocks = elementPath.Split('/').Where(x => !String.IsNullOrWhiteSpace(x)).ToList();
            if (pathBlocks.Count <= 0)
            {
                Log.Error("Element path [{Path}] doesn't contain any meaningful path", elementPath);
                return null;
            }

            // The root is read by reflection from a non-public instance field named "root" on the
            // screen's runtime type.
            FieldInfo rootField = screen.GetType().GetField("root", BindingFlags.NonPublic | BindingFlags.Instance);
            if (rootField?.GetValue(screen) is not VisualElement rootVisualElement)
            {
                Log.Error("Screen bellow the tutorial ({Screen}) has no root", secondaryScreen.name);
                return null;
            }

            VisualElement searchedElement = pathBlocks.Aggregate(rootVisualElement, (current, pathBlock) =>
            {
                // Once a segment yields null, the remaining segments pass null through and the
                // method returns null.
                if (current == null) return null;
                return current.AssertQ(pathBlock);
            });

            return searchedElement;
        }

        private void ShowEndDialog()
        {
            var dialog = new SimpleUitkDialog(I18n.Get("TutorialEndDialogTitle"),
                text: null, buttons: new[] {
                    new SimpleUitkDialog.ButtonDefinition(SimpleUitkDialog.ButtonStyle.Default, I18n.Get("TutorialEndDialogNo")),
                    new SimpleUitkDialog.ButtonDefinition(SimpleUitkDialog.ButtonStyle.Danger, I18n.Get("TutorialEndDialogYes"), ForceQuitTutorial)});
            ShowDialog(dialog);
        }

        private void EndTutorial()
        {
            // The "finished" event is fired by the scenario's "quit-tutorial" action; the ride
            // itself continues.
            AnalyticsExtensions.Fire(AnalyticName + "/tutorial-finish", "finished");

            Close();
        }

        private void ForceQuitTutorial()
        {
            AnalyticsExtensions.Fire(AnalyticName + "/tutorial-finish", "force-quit");

            // Unlike the other ways to finish, quitting from the dialog also runs the end-ride
            // callback given to Init.
            Close();
            endRide?.Invoke();
        }

        protected override void LoadViews()
        {
            base.LoadViews();
            messageRect = root.AssertQ("MessageRect");
            messageRectTitle = messageRect.AssertQ<Label>("Title");
            messageRectText = messageRect.AssertQ<Label>("Text");
            elementHighlight = root.AssertQ("ElementHighlight");

            endBox = root.AssertQ("EndBox");
            endButton = endBox.AssertQ<Button>("EndButton");

            // Message and highlight start hidden until the first message step.
            messageRect.SetDisplay(false);
            elementHighlight.SetDisplay(false);

            endButton.Clicked(ShowEndDialog);

            VisualElement backgroundElement = root.AssertQ("ScreenBackground");
            // Clicks on the background show a hint toast instead of reaching anything below.
            backgroundElement.Clicked(EmptySpaceClick);
        }

        private void EmptySpaceClick()
        {
            const string toastId = "TutorialClickAttemptToast";
            // The fixed toast id keeps repeated clicks from stacking toasts while one is shown.
            if (Toast.IsShown(toastId))
            {
                return;
            }

            var toast = new Toast(I18n.Get("TutorialClickAttemptToast"), ToastStyle.Info) {
                Id = toastId
            };
            toast.Show(null, true);
        }

        protected override void SetUpNavigation(UitkNavigation navigationToSet)
        {
            // The end button takes default navigation focus, as this screen has no other button.
            navigationToSet.Default = endButton;
        }

        public override void OnEscape()
        {
            // Escape asks for confirmation through the end dialog instead of closing the tutorial
            // directly.
            ShowEndDialog();
        }
    }
}
