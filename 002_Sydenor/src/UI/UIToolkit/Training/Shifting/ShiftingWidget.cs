/*
 * Shows the current bike gear in a training screen widget and animates gear changes.
 * ShiftingWidget receives shifting state and gear-change messages through Caliburn.Micro handlers
 * and picks one of two views: a single gear counter for Sequential shifting, or separate front and
 * rear counters for FronAndRear. TwoGearShiftingView animates a change by writing the new gear
 * into a "higher" or "lower" label and adding a USS class to a shared background element. When the
 * transition ends, a one-shot callback copies that label into the current-gear label and removes
 * the class.
 */
using Sydenor.Backend.Device.Shifting;
using Sydenor.Backend.Device.Shifting.Message;
using ShiftingStateMessage = Sydenor.Backend.Device.Shifting.Message.ShiftingStateMessage;
using Sydenor.UI.Training.Shifting;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Customization;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.Shifting
{
    public class ShiftingWidget : UitkTemplateScript, ITrainingScreenWidget,
        Caliburn.Micro.IHandle<ShiftingStateMessage>, Caliburn.Micro.IHandle<CurrentGearChangedMessage>
    {
        private readonly OneGearShiftingView oneGearView;
        private readonly TwoGearShiftingView twoGearView;
        public ShiftingWidget(VisualElement root) : base(root)
        {
            // "Background" is handed to both views as the element whose class list drives their
            // shift animations, so styles for either view hang off this one element.
            var widgetRoot = root.AssertQ("Background");
            oneGearView = new OneGearShiftingView(root.AssertQ("OneGearShiftingView"), widgetRoot);
            twoGearView = new TwoGearShiftingView(root.AssertQ("TwoGearShiftingView"), widgetRoot);
            // Everything starts hidden; only a ShiftingStateMessage with Active set makes the
            // widget visible again.
            oneGearView.SetDisplay(false);
            twoGearView.SetDisplay(false);
            // Each time the element is attached to a panel, a new state request goes out, so the
            // display is refreshed from the backend's reply rather than from stale state.
            root.RegisterCallback<AttachToPanelEvent>(_ =>
            {
                UIController.Instance.AppCommandDispatcher.Dispatch(new ShiftingStateCommand());
            });
            SetDisplay(false);
        }

        /// <summary>
        /// Asks for the current shifting state; the answer comes back asynchronously as a
        /// ShiftingStateMessage handled below.
        /// </summary>
        public void Init()
        {
            UIController.Instance.AppCommandDispatcher.Dispatch(new ShiftingStateCommand());
        }

        void Caliburn.Micro.IHandle<ShiftingStateMessage>.Handle(ShiftingStateMessage msg)
        {
            // Messages arriving while detached or null are dropped, leaving the views as they
            // were.
            if (IsDetached || msg == null)
                return;

            // Visibility follows Active before the checks below, so an active message with
            // ShiftingType.None or no gear shows the widget but leaves both views unchanged.
            SetDisplay(msg.Active);
            if (!msg.Active || msg.ShiftingType == ShiftingType.None || msg.CurrentGear == null)
                return;
            switch (msg.ShiftingType)
            {
                case ShiftingType.Sequential:
                {
                    twoGearView.SetDisplay(false);
                    oneGearView.SetGear(msg.CurrentGear);
                    oneGearView.SetDisplay(true);
                    break;
                }
                case ShiftingType.FronAndRear:
                {
                    oneGearView.SetDisplay(false);
                    twoGearView.SetGear(msg.CurrentGear.FrontGearIndex, msg.CurrentGear.RearGearIndex);
                    twoGearView.SetDisplay(true);
                    break;
                }
                // Any other shifting type hides both views and the whole widget.
                default:
                {
                    oneGearView.SetDisplay(false);
                    twoGearView.SetDisplay(false);
                    SetDisplay(false);
                    break;
                }
            }
        }

        void Caliburn.Micro.IHandle<CurrentGearChangedMessage>.Handle(CurrentGearChangedMessage msg)
        {
            // Gear changes don't touch the widget's own visibility; only the two child views are
            // switched here.
            if (IsDetached || msg == null)
                return;
            switch (msg.ShiftingType)
            {
                case ShiftingType.Sequential:
                {
                    twoGearView.SetDisplay(false);
                    oneGearView.SetDisplay(true);
                    // In sequential mode only RearGearChanged triggers an animation from the
                    // previous gear; otherwise the gear is set directly.
                    if (msg.RearGearChanged) oneGearView.SetAnimated(msg.TargetGear, msg.PreviousGear);
                    else oneGearView.SetGear(msg.TargetGear);
                    break;
                }
                case ShiftingType.FronAndRear:
                {
                    oneGearView.SetDisplay(false);
                    twoGearView.SetDisplay(true);
                    // The current labels are set to the target before any animation starts. If
                    // both FrontGearChanged and RearGearChanged are true, only the front animates.
                    twoGearView.SetGear(msg.TargetGear.FrontGearIndex, msg.TargetGear.RearGearIndex);
                    if (msg.FrontGearChanged) twoGearView.SetFrontAnimated(msg.TargetGear, msg.PreviousGear);
                    else if (msg.RearGearChanged) twoGearView.SetRearAnimated(msg.TargetGear, msg.PreviousGear);
                    break;
                }
                default:
                {
                    oneGearView.SetDisplay(false);
                    twoGearView.SetDisplay(false);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Gear indices are zero-based here and shown one-based by GearText. Each of the front and rear
    /// sides has current, higher and lower labels.
    /// </summary>
    public class TwoGearShiftingView : UitkTemplateScript
    {
        /// <summary>
        /// The direction classes are added to widgetRoot, not to this view's own root; the
        /// stylesheet is expected to key transitions on them.
        /// </summary>
        private const string ShiftDownFront = "two-shift-down-front";
        private const string ShiftUpFront = "two-shift-up-front";
        private const string ShiftDownRear = "two-shift-down-rear";
        private const string ShiftUpRear = "two-shift-up-rear";
        private readonly Label currentFrontGearLabel;
        private readonly Label higherFrontGearLabel;
        private readonly Label lowerFrontGearLabel;

        private readonly Label currentRearGearLabel;
        private readonly Label higherRearGearLabel;
        private readonly Label lowerRearGearLabel;
        private readonly VisualElement widgetRoot;

        public TwoGearShiftingView(VisualElement root, VisualElement widgetRootToSet) : base(root)
        {
            widgetRoot = widgetRootToSet;
            var frontElement = root.AssertQ("FrontGear");
            var rearElement = root.AssertQ("RearGear");
            currentFrontGearLabel = frontElement.AssertQ<Label>("GearCurrent");
            higherFrontGearLabel = frontElement.AssertQ<Label>("GearHigher");
            lowerFrontGearLabel = frontElement.AssertQ<Label>("GearLower");
            currentRearGearLabel = rearElement.AssertQ<Label>("GearCurrent");
            higherRearGearLabel = rearElement.AssertQ<Label>("GearHigher");
            lowerRearGearLabel = rearElement.AssertQ<Label>("GearLower");
        }

        public void SetFrontAnimated(GearIndicator newGear, GearIndicator oldGear)
        {
            if (newGear == null || oldGear == null)
                return;
            // Equal indices count as a downshift. For example, front 0 to 1 is up: "1" would
            // become "2" in the higher label and ShiftUpFront is added.
            var isUp = newGear.FrontGearIndex > oldGear.FrontGearIndex;
            if (isUp)
            {
                higherFrontGearLabel.text = GearText(newGear.FrontGearIndex);
                // The opposite direction class is removed first so at most one front direction
                // class is active when the new one is added.
                widgetRoot.RemoveFromClassList(ShiftDownFront);
            }
            else
            {
                lowerFrontGearLabel.text = GearText(newGear.FrontGearIndex);
                widgetRoot.RemoveFromClassList(ShiftUpFront);
            }

            widgetRoot.EnableInClassList(isUp ? ShiftUpFront : ShiftDownFront, true);
            // Registered on each animated change and removed by FrontTransitionEnd on the first
            // TransitionEndEvent it receives.
            widgetRoot.RegisterCallback<TransitionEndEvent>(FrontTransitionEnd);
        }

        public void SetRearAnimated(GearIndicator newGear, GearIndicator oldGear)
        {
            if (newGear == null || oldGear == null)
                return;
            var isUp = newGear.RearGearIndex > oldGear.RearGearIndex;
            if (isUp)
            {
                higherRearGearLabel.text = GearText(newGear.RearGearIndex);
                widgetRoot.RemoveFromClassList(ShiftDownRear);
            }
            else
            {
                lowerRearGearLabel.text = GearText(newGear.RearGearIndex);
                widgetRoot.RemoveFromClassList(ShiftUpRear);
            }

            widgetRoot.EnableInClassList(isUp ? ShiftUpRear : ShiftDownRear, true);
            widgetRoot.RegisterCallback<TransitionEndEvent>(RearTransitionEnd);
        }

        public void SetGear(int frontIndex, int rearIndex)
        {
            currentFrontGearLabel.text = GearText(frontIndex);
            currentRearGearLabel.text = GearText(rearIndex);
        }

        private void RearTransitionEnd(TransitionEndEvent evt)
        {
            // Unregistering first makes this a one-shot handler, so later transitions on
            // widgetRoot don't rerun it.
            widgetRoot.UnregisterCallback<TransitionEndEvent>(RearTransitionEnd);
            // Whichever direction class is still present decides which pending label becomes the
            // current rear gear; removing it lets the next change animate again.
            if (widgetRoot.ClassListContains(ShiftUpRear))
            {
                currentRearGearLabel.text = higherRearGearLabel.text;
                widgetRoot.RemoveFromClassList(ShiftUpRear);
            }
            else
            {
                currentRearGearLabel.text = lowerRearGearLabel.text;
                widgetRoot.RemoveFromClassList(ShiftDownRear);
            }
        }

        private void FrontTransitionEnd(TransitionEndEvent evt)
        {
            widgetRoot.UnregisterCallback<TransitionEndEvent>(FrontTransitionEnd);
            // Same settle step as the rear side: the up class selects the higher label, otherwise
            // the lower one is copied in.
            if (widgetRoot.ClassListContains(ShiftUpFront))
            {
                currentFrontGearLabel.text = higherFrontGearLabel.text;
                widgetRoot.RemoveFromClassList(ShiftUpFront);
            }
            else
            {
                currentFrontGearLabel.text = lowerFrontGearLabel.text;
                widgetRoot.RemoveFromClassList(ShiftDownFront);
            }
        }

        private static string GearText(int gearIndex)
        {
            // Converts the zero-based index to a one-based gear number. Below 10 a transparent "0"
            // is prefixed so one-digit and two-digit gears take the same width: index 4 gives "5"
            // padded, index 9 gives "10".
            var gearNumber = gearIndex + 1;
            return gearNumber >= 10 ? gearNumber.ToString() : $"<color=#00000000>0</color>{gearNumber}";
        }
    }
}
