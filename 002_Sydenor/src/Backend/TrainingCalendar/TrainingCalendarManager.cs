/*
 * Fetches today's planned entries from the training calendar client and wraps them in a view
 * model. Callers get a result rather than an exception, because any failure in the fetch or in the
 * conversion is logged as a warning and becomes an empty entry list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using ArApp.Bff.Model.Content;
using ArApp.Bff.Model.Response;
using NLog;
using Sydenor.Backend.TrainingCalendar.Model;
using PeldaRia.Logging;

namespace Sydenor.Backend.TrainingCalendar
{
    public class TrainingCalendarManager
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        private readonly IBffTrainingCalendarClient trainingCalendarClient;

        public TrainingCalendarManager(IBffTrainingCalendarClient trainingCalendarClient)
        {
            this.trainingCalendarClient = trainingCalendarClient;
        }

        public async Task<TrainingCalendarPlannedEntriesViewModel> GetPlannedEntries()
        {
            try
            {
                // The default cancellation token is passed, so this request cannot be cancelled
                // from here.
                var result = await trainingCalendarClient.GetCurrentDayPlannedEntries(default);

                return new TrainingCalendarPlannedEntriesViewModel(result.PlannedEntries);
            }
            catch (Exception e)
            {
                Log.Warn(e, "Error fetching planned entries from Training Calendar: {Message}", e.Message);

                // An empty list gives a view model with no entries.
                return new TrainingCalendarPlannedEntriesViewModel(new List<ContentContractData>());
            }
        }
    }
}
