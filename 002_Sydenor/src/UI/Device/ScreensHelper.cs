/*
 * Chains the two classic trainer screens. Picking a trainer on the first screen pushes a features
 * screen seeded with the brand, the name and the bike set's current tire size. Confirming that
 * screen writes the choices into the bike device set. Cancelling it pops only the features screen,
 * which leaves the trainer list open for another pick.
 */
using System;
using Sydenor.Backend.Device.Trainers;
using Sydenor.Backend.DeviceSet;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Device.ClassicTrainers;

namespace Sydenor.UI.Device
{
    public static class ScreensHelper
    {
        /// <summary>
        /// Brand and trainer first, then the trainer's resistance level and wheel size. The chosen
        /// trainer and wheel size go into the bike set, both screens close and finalSuccessAction runs.
        /// </summary>
        public static void ShowClassicTrainerSelectionScreen(DeviceSetManager deviceSetManager, Action finalSuccessAction)
        {
            // Declared before it is assigned so the OK callback can pop it. It is already set by
            // the time a trainer can be picked.
            SelectTrainerScreen selectScreen = null;
            selectScreen = SelectTrainerScreen.CreateScreen((brand, name) =>
            {
                var helper = new ClassicTrainerHelper { Brand = brand, Name = name, TireSize = deviceSetManager.BikeDeviceSet.TireSize };
                var featuresScreen = SelectTrainerFeaturesScreen.CreateScreen(helper);
                featuresScreen.Controller.CancelAction = () => Screens.Pop(featuresScreen);
                featuresScreen.Controller.OkAction = chosen =>
                {
                    // A null parameter set or a null tire size leaves the bike set's existing
                    // value as it was.
                    if (chosen.ClassicTrainerParameters != null)
                    {
                        deviceSetManager.BikeDeviceSet.ClassicTrainer = chosen.ClassicTrainerParameters;
                    }
                    if (chosen.TireSize != null)
                    {
                        deviceSetManager.BikeDeviceSet.TireSize = chosen.TireSize;
                    }
                    // The features screen is popped first because it was pushed on top of the
                    // selection screen.
                    Screens.Pop(featuresScreen);
                    Screens.Pop(selectScreen);
                    finalSuccessAction?.Invoke();
                };
                Screens.Push(featuresScreen);
            });
            Screens.Push(selectScreen);
        }
    }
}
