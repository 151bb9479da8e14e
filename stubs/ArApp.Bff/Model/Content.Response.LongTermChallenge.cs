// Stand-in for the maker's BFF model (namespace ArApp.Bff.Model.Content.Response.LongTermChallenge): DTOs read from the BFF's JSON, members as the app uses them.
using System;
using System.Collections.Generic;

namespace ArApp.Bff.Model.Content.Response.LongTermChallenge
{
    public class LongTermChallengeViewModelContractData
    {
        public ArApp.Bff.Model.Response.LongTermChallengeContractData Data { get; set; }
        public bool HasYearlySubscription { get; set; }
        public string CaptionTag { get; set; }
    }
}
