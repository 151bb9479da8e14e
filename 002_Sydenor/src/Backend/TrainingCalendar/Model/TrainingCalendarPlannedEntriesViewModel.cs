/*
 * Converts planned-entry contract data into tile view models. Entries whose converted content is
 * not a BaseTileViewModel are dropped without notice.
 */
using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Content;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Model;

namespace Sydenor.Backend.TrainingCalendar.Model
{
    public class TrainingCalendarPlannedEntriesViewModel
    {
        public List<BaseTileViewModel> PlannedEntries { get; }

        public TrainingCalendarPlannedEntriesViewModel(List<ContentContractData> contentData)
        {
            PlannedEntries = contentData.Select(con => con.ToContentData()).OfType<BaseTileViewModel>().ToList() ?? new List<BaseTileViewModel>();
        }
    }
}
