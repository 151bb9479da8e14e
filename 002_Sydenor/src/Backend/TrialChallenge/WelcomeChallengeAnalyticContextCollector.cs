/*
 * Analytics context named welcome_challenge_context. Its fluent With methods each write one
 * parameter into DataCollector and return the same collector. A caller can therefore chain
 * activity id, task id, task type and total task count before the events are sent.
 */
using System;
using PeldaRia.Analytics.Common;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.TrialChallenge.Model;

namespace Sydenor.Backend.TrialChallenge
{
    /// <summary>
    /// Context of the welcome challenge task being ridden, attached to the analytics events that follow.
    /// </summary>
    public class WelcomeChallengeAnalyticContextCollector : BaseGenericAnalyticsContextDataCollector
    {
        public override string ContextName => "welcome_challenge_context";

        public WelcomeChallengeAnalyticContextCollector WithActivityId(Guid activityId)
        {
            DataCollector.WithParameterValue("activity_id", activityId);
            return this;
        }

        public WelcomeChallengeAnalyticContextCollector WithTaskId(int taskId)
        {
            DataCollector.WithParameterValue("task_id", taskId);
            return this;
        }

        public WelcomeChallengeAnalyticContextCollector WithTaskType(TrialChallengeTaskType taskType)
        {
            // The task type is sent as the value from ToContextAnalyticValue, not as its enum
            // name.
            DataCollector.WithParameterValue("task_type", taskType.ToContextAnalyticValue());
            return this;
        }

        public WelcomeChallengeAnalyticContextCollector WithTotalTask(int totalTask)
        {
            DataCollector.WithParameterValue("total_task", totalTask);
            return this;
        }
    }
}
