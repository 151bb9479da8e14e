/*
 * Backs the training plan detail buttons by acting on whichever plan view model was last given to
 * SetTrainingPlan. Join and Leave register or unregister through the training plan manager,
 * replace the stored view model with the one returned, and show a toast on failure. GoToNextUnit
 * opens the next workout, first offering an FTP test promo when the plan asks for one and the
 * user's last FTP test is more than 30 days old.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Workout;
using Sydenor.Backend.Workout.Content;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Toasts;
using Sydenor.UI.Workout.Dialogs.FtpTestPromo;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Styles;
using Sydenor.Backend.TrainingPlan;
using Sydenor.Backend.TrainingPlan.Model;
using Sydenor.Backend.User;
using PeldaRia.UI;

namespace Sydenor.UI.TrainingPlan.Content.Components
{
    public class TrainingPlanControlComponent
    {
        private ITrainingPlanManager trainingPlanManager;
        /// <summary>
        /// Set by SetTrainingPlan, then replaced by the result of each successful Join or Leave, so
        /// later calls act on the latest server state.
        /// </summary>
        private TrainingPlanButtonsViewModel trainingPlan;
        private IUserSettingsManager userSettingsManager;

        public TrainingPlanControlComponent()
        {
            trainingPlanManager = IoC.Get<ITrainingPlanManager>();
            userSettingsManager = IoC.Get<IUserSettingsManager>();
        }
        
        public void SetTrainingPlan(TrainingPlanButtonsViewModel tp)
        {
            trainingPlan = tp;
        }

        public async Task Join()
        {
            try
            {
                // trainingPlan.Id is read inside the try, so calling Join before SetTrainingPlan
                // ends in the failure toast rather than an unhandled exception.
                var registered = await trainingPlanManager.RegisterAsync(trainingPlan.Id);
                trainingPlan = registered;
                new Toast(I18n.Get("TrainingPlanDetailJoinedAndAddedToCalendar")).Show();
            }
            catch (Exception)
            {
                new Toast(I18n.Get("TrainingPlanDetailJoinFailed"), ToastStyle.Error).Show();
            }
        }

        public async Task Leave()
        {
            try
            {
                // Unlike Join, a successful leave shows no toast. Only a failure is reported.
                var registered = await trainingPlanManager.LeaveAsync(trainingPlan.Id);
                trainingPlan = registered;
            }
            catch (Exception)
            {
                new Toast(I18n.Get("TrainingPlanDetailLeaveFailed"), ToastStyle.Error).Show();
            }
        }

        public void GoToNextUnit()
        {
            // Nothing happens when no plan is set or the plan has no next unit.
            if (trainingPlan?.NextUnit is null)
                return;
            
            if(trainingPlan.NextUnit.UnitType == TrainingPlanUnitType.Workout)
            {
                // The screen push is passed as the skip action, so it runs either right away or
                // when the user skips the FTP promo dialog.
                FtpPromo(() =>
                    Screens.Push(new WorkoutDetailScreenAddress(trainingPlan.NextUnit.UnitId)));
                return;    
            }
            
            throw new NotImplementedException();
        }

        private bool IsFreshFtpTestNeeded()
        {
            var lastFtpDate = userSettingsManager.GetLocalSettings().LastFtpTestDate;
            // Compares against local time 30 days ago. For example, a last test 45 days ago
            // returns true and one 10 days ago returns false.
            return lastFtpDate < DateTime.Now - TimeSpan.FromDays(30);
        }

        private void FtpPromo(Action skip)
        {
            // The dialog appears only when the plan allows the promo and the last test is stale.
            // Otherwise the skip action runs at once.
            if (trainingPlan.ShouldShowFtpPromo && IsFreshFtpTestNeeded())
            {
                var dialog = UIRect.Create<FtpTestPromoDialog>();
                dialog.SetCancellable();
                dialog.SetSkipAction(skip);
                dialog.ShowDialog();
            }
            else
            {
                skip?.Invoke();
            }
        }
    }
}
