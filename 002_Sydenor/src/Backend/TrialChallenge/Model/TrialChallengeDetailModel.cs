/*
 * Turns trial challenge contract data from the backend into view models for the tiles, header,
 * buttons and reward. TrialChallengeItem is the shared core. It maps each task contract into a
 * TrialChallengeTaskItem, sorts the tasks by Order and applies a set of completed task IDs to
 * their mutable IsCompleted flags. Each task in turn maps its instruction contracts into timed
 * instructions. View models built straight from contract data pass no completed set, so their
 * tasks stay uncompleted until UpdateTaskCompletionStatus is called with stored IDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Content.Response.TrialChallenge;
using ArApp.Bff.Model.Response.TrialChallenge;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Translation;
using PeldaRia.Analytics;
using Sydenor.Backend.Training.Instructions;

namespace Sydenor.Backend.TrialChallenge.Model
{
    public class TrialChallengeButtonsViewModel : IContentData
    {
        public TrialChallengeItem Data { get; }
        
        public TrialChallengeButtonsViewModel(TrialChallengeButtonsViewModelContractData data)
        {
            Data = new TrialChallengeItem(data.Tasks, null);
        }
    }
    
    public class TrialChallengeHeaderViewModel : BaseTileViewModel
    {
        public TrialChallengeItem Data { get; }
        public TimeSpan TrialExpiresIn { get; }

        public TrialChallengeHeaderViewModel(TrialChallengeHeaderViewModelContractData data) 
            : base(string.Empty)
        {
            Data = new TrialChallengeItem(data.Tasks, null);
            // Unlike the contract constructor of TrialChallengeViewModel, this does no clamping,
            // so a negative ExpiresInSeconds yields a negative span.
            TrialExpiresIn = TimeSpan.FromSeconds(data.ExpiresInSeconds);
        }

        /// <summary>
        /// The header reports no analytics data, unlike the reward, task and challenge tiles.
        /// </summary>
        public override IAddressableViewAnalyticsData Analytics => null;
    }

    public class TrialChallengeItem
    {
        /// <summary>
        /// Read-only list sorted ascending by Order; it is empty rather than null when the contract
        /// has no task list.
        /// </summary>
        public IReadOnlyList<TrialChallengeTaskItem> Tasks { get; }

        public TrialChallengeItem(List<TrialChallengeTaskContractData> tasks, HashSet<string> completedTrialTasks )
        {
            // OrderBy is a stable sort, so tasks with equal Order keep their contract order.
            Tasks = (tasks == null ?
                new List<TrialChallengeTaskItem>() :
                tasks.Select(t => new TrialChallengeTaskItem(t)).OrderBy(o => o.Order).ToList())
                .AsReadOnly();
                
            UpdateTaskCompletionStatus(completedTrialTasks);   
        }
        
        /// <summary>
        /// Sets each task's flag to its membership in the set, so it can also clear a flag: with
        /// {"a"}, tasks a and b end as true and false. A null set changes nothing.
        /// </summary>
        public void UpdateTaskCompletionStatus(HashSet<string> completedTrialTasks)
        {
            foreach (var task in Tasks)
            {
                if (task != null && completedTrialTasks != null)
                {
                    task.IsCompleted = completedTrialTasks.Contains(task.Id);
                }
            }
        }
    }
    
    public class TrialChallengeRewardViewModel : BaseTileViewModel
    {
        public string Title { get; }
        public string Description { get; }

        public TrialChallengeRewardViewModel(TrialChallengeRewardViewModelContractData data)
            : base(string.Empty)
        {
            Title = data.Title;
            Description = data.Description;

            Analytics = new TileAddressableAnalyticsData("trial-challenge-reward", string.Empty);
        }

        public override IAddressableViewAnalyticsData Analytics { get; }    
    }
    
    public class TrialChallengeTaskInstructionItem
    {
        public TimeInstruction TimeInstruction { get; }

        public TrialChallengeTaskInstructionItem(TrialChallengeTaskInstructionContractData contractData)
        {
            // A null instruction contract throws here, which aborts the whole Instructions
            // projection of its task and with it the task's construction.
            if (contractData == null)
                throw new ArgumentNullException("TrialChallengeTaskInstructionItem cannot be created because contractData is null.");

            // ShowAt 30 and ShowForSeconds 5 become spans of 30 s and 5 s, passed with the text to
            // TimeInstruction.
            var showAt = contractData.ShowAt;
            var showForSeconds = contractData.ShowForSeconds;
            var instructionText = contractData.Text;
            var showFor = TimeSpan.FromSeconds(showForSeconds);
            
            TimeInstruction = new TimeInstruction(instructionText, TimeSpan.FromSeconds(showAt), showFor);
        }
    }

    /// <summary>
    /// One task of the challenge. Every field is copied once from the contract except IsCompleted,
    /// which TrialChallengeItem and the manager set afterwards.
    /// </summary>
    public class TrialChallengeTaskItem
    {
        public string Id { get; }
        public int Order { get; }
        public int GhostCount { get; }
        public TrialChallengeTaskType TaskType { get; }
        public int RouteId { get; }
        public int? WorkoutId { get; }
        public string ImageUrl { get; }
        public string DetailUrl { get; }
        public IReadOnlyList<TrialChallengeTaskInstructionItem> Instructions { get; }
        public bool IsCompleted { get; set; }

        public TrialChallengeTaskItem(TrialChallengeTaskContractData contractData)
        {
            if (contractData == null)
                throw new ArgumentNullException("TrialChallengeTaskItem cannot be created because contractData is null.");
            
            Id = contractData.Id;
            Order = contractData.Order;
            GhostCount = contractData.GhostsCount;
            // A plain numeric cast, so a contract value with no matching enum member is kept as
            // that number rather than rejected.
            TaskType = (TrialChallengeTaskType)contractData.TaskType;
            RouteId = contractData.RouteId;
            WorkoutId = contractData.WorkoutId;
            ImageUrl = contractData.ImageUrl;
            DetailUrl = contractData.DetailUrl;
            // A missing instruction list becomes an empty read-only list, so consumers never see
            // null here.
            Instructions = (contractData.Instructions == null ?
                new List<TrialChallengeTaskInstructionItem>()
                : contractData.Instructions.Select(i => new TrialChallengeTaskInstructionItem(i)).ToList()).AsReadOnly();
        }
    }

    public class TrialChallengeTaskTileViewModel : BaseTileViewModel
    {
        public TrialChallengeTaskItem Data { get; }
        public string WelcomeChallengeTaskJustRideDescription { get; }
        public string WelcomeChallengeTaskTimeTrialDescription { get; }
        public string WelcomeChallengeTaskWorkoutDescription { get; }

        /// <summary>
        /// recommendationId goes to the base tile; the task contract in data.Data must be non-null,
        /// or TrialChallengeTaskItem throws.
        /// </summary>
        public TrialChallengeTaskTileViewModel(TrialChallengeTaskTileViewModelContractData data, string recommendationId = null)
            : base(recommendationId)
        {
            Data = new TrialChallengeTaskItem(data.Data);
            WelcomeChallengeTaskJustRideDescription = data.WelcomeChallengeTaskJustRideDescription;
            WelcomeChallengeTaskTimeTrialDescription = data.WelcomeChallengeTaskTimeTrialDescription;
            WelcomeChallengeTaskWorkoutDescription = data.WelcomeChallengeTaskWorkoutDescription;

            // Analytics identifies this tile by its task ID, while the challenge tile passes none.
            Analytics = new TileAddressableAnalyticsData("trial-challenge", Data?.Id);
        }

        public override IAddressableViewAnalyticsData Analytics { get; }
    }

    public sealed class TrialChallengeViewModel : BaseTileViewModel
    {
        public TrialChallengeItem Data { get; }
        public TimeSpan TrialExpiresIn { get; }
        
        /// <summary>
        /// Stores the given item as is, so completion flags already set on it are kept, and later
        /// changes to it show through this view model.
        /// </summary>
        public TrialChallengeViewModel(TrialChallengeItem data, TimeSpan trialExpiresIn, string recommendationId = null, string captionTag = null) : base(recommendationId, captionTag)
        {
            Data = data;
            TrialExpiresIn = trialExpiresIn;
            
            Analytics = new TileAddressableAnalyticsData("trial-challenge", null);
        }

        /// <summary>
        /// Built from contract data with an empty recommendation ID and the localized
        /// recommended-tag caption; its tasks start uncompleted.
        /// </summary>
        public TrialChallengeViewModel(TrialChallengeTileViewModelContractData data) : base(string.Empty, I18n.Get("TileSydenorRecommendedTag"))
        {
            Data = new TrialChallengeItem(data.Tasks, null);
            // Zero or negative seconds clamp to TimeSpan.Zero: -5 gives zero, and 3600 gives one
            // hour.
            TrialExpiresIn = data.ExpiresInSeconds > 0 ? TimeSpan.FromSeconds(data.ExpiresInSeconds) : TimeSpan.Zero;
            
            Analytics = new TileAddressableAnalyticsData("trial-challenge", null);
        }

        public override IAddressableViewAnalyticsData Analytics { get; }    
    }
}
