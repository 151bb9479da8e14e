// Stand-in for the maker's BFF model (namespace ArApp.Bff.Model.Response.TrialChallenge): DTOs read from the BFF's JSON, members as the app uses them.
using System;
using System.Collections.Generic;

namespace ArApp.Bff.Model.Response.TrialChallenge
{
    public class TrialChallengeContractData
    {
        public List<TrialChallengeTaskContractData> Tasks { get; set; }
    }
    public class TrialChallengeTaskContractData
    {
        public string DetailUrl { get; set; }
        public int GhostsCount { get; set; }
        public string Id { get; set; }
        public string ImageUrl { get; set; }
        public int Order { get; set; }
        public int RouteId { get; set; }
        public int? WorkoutId { get; set; }
        public List<TrialChallengeTaskInstructionContractData> Instructions { get; set; }
        public int TaskType { get; set; }
    }
    public class TrialChallengeTaskInstructionContractData
    {
        public double ShowAt { get; set; }
        public double ShowForSeconds { get; set; }
        public string Text { get; set; }
    }
}
