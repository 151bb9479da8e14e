/*
 * Table content that turns each contract entry in data.Data into a WeeklyGoalData, keeping the
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Content.Response.WeeklyGoals;
using Sydenor.Backend.ContentProvider.Model;

namespace Sydenor.Backend.WeeklyGoal.Model
{
    public class WeeklyGoalsTableViewModel : IContentData
    {
        public IReadOnlyList<WeeklyGoalData> Goals { get; }

        public WeeklyGoalsTableViewModel(WeeklyGoalsTableViewModelContractData data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data), "Contract data cannot be null.");

            // The list is built once here; a null entry in data.Data throws inside the
            // WeeklyGoalData constructor.
            Goals = data.Data.Select(g => new WeeklyGoalData(g)).ToList();
        }
    }
}
