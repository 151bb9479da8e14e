/*
 * Passes ShiftingStateMessage updates to the shifting view on the same object, and on Start
 * dispatches a ShiftingStateCommand to ask for the current state. Any state other than Active
 * hides the view. Otherwise a gear change is animated, a repeat message just sets the gear, and
 * the view is shown.
 */
using Sydenor.Backend.Device.Shifting;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.Training.Shifting
{
    public class ShiftingViewController : ViewController,
        Caliburn.Micro.IHandle<ShiftingStateMessage>
    {
        private IShiftingView view;

        protected override void Awake()
        {
            base.Awake();

            // Falls back to DistanceWorkoutShiftingView; if neither is present, view stays null.
            view = GetComponent<ShiftingView>();
            if (view == null)
            {
                view = GetComponent<DistanceWorkoutShiftingView>();
            }
        }

        protected override void Start()
        {
            base.Start();
            UIController.Instance.AppCommandDispatcher.Dispatch(new ShiftingStateCommand());
        }

        void Caliburn.Micro.IHandle<ShiftingStateMessage>.Handle(ShiftingStateMessage msg)
        {
            // Messages that arrive after the controller is destroyed are ignored.
            if (IsDestroyed || msg == null)
            {
                return;
            }

            if (msg.State != ShiftingState.Active)
            {
                view.Active = false;
                return;
            }

            if (msg.GearChanged)
            {
                // Active is only set true after this call, so with ShiftingView the first change
                // after being hidden sets the gear without animating.
                view.SetGearAnimated(msg.CurrentGear, msg.PreviousGear);
            }
            else
            {
                view.SetGear(msg.CurrentGear);
            }

            view.Active = true;
        }
    }
}
