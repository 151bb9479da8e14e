// Stand-in for the maker's BFF model (namespace ArApp.Bff.Model.Content.Response.TrialChallenge): DTOs read from the BFF's JSON, members as the app uses them.
using System;
using System.Collections.Generic;
using ArApp.Bff.Model.Response.TrialChallenge;

namespace ArApp.Bff.Model.Content.Response.TrialChallenge
{
    public class TrialChallengeButtonsViewModelContractData
    {
        public List<TrialChallengeTaskContractData> Tasks { get; set; }
    }
    public class TrialChallengeHeaderViewModelContractData
    {
        public List<TrialChallengeTaskContractData> Tasks { get; set; }
        public long ExpiresInSeconds { get; set; }
    }
    public class TrialChallengeRewardViewModelContractData
    {
        public string Description { get; set; }
        public string Title { get; set; }
    }
    public class TrialChallengeTaskTileViewModelContractData
    {
        public TrialChallengeTaskContractData Data { get; set; }
        public string WelcomeChallengeTaskJustRideDescription { get; set; }
        public string WelcomeChallengeTaskTimeTrialDescription { get; set; }
        public string WelcomeChallengeTaskWorkoutDescription { get; set; }
    }
    public class TrialChallengeTileViewModelContractData
    {
        public List<TrialChallengeTaskContractData> Tasks { get; set; }
        public long ExpiresInSeconds { get; set; }
    }
}
