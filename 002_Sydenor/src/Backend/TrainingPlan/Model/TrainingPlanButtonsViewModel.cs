using System;
using ArApp.Bff.Model.Content.Response.TrainingPlan;
using Sydenor.Backend.ContentProvider.Model;

namespace Sydenor.Backend.TrainingPlan.Model
{
    /// <summary>
    /// Data the training plan action buttons act on: the plan, the user's state in it and the
    /// unit to ride next (null when there is none).
    /// </summary>
    public class TrainingPlanButtonsViewModel : IContentData
    {
        public int Id { get; }
        public ArApp.Bff.Model.Content.Response.TrainingPlan.TrainingPlanState State { get; }
        public TrainingPlanUnit NextUnit { get; }
        public bool ShouldShowFtpPromo { get; }

        public TrainingPlanButtonsViewModel(TrainingPlanButtonsViewModelContractData data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data), $"Contract data cannot be null.");
            }

            Id = data.Id;
            State = data.State;
            NextUnit = data.NextUnit != null ? new TrainingPlanUnit(data.NextUnit) : null;
            ShouldShowFtpPromo = data.ShouldShowFtpPromo;
        }
    }
}
