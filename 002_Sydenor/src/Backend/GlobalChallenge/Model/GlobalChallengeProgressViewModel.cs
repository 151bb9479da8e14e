/*
 * Turns the progress contract into a view model holding the challenge's current meters and its
 * stages, converted to GlobalChallengeStageData.
 */
using System.Collections.Generic;
using ArApp.Bff.Model.Content.Response.GlobalChallenge;
using Sydenor.Backend.ContentProvider.Model;

namespace Sydenor.Backend.GlobalChallenge.Model
{
    public class GlobalChallengeProgressViewModel : IContentData
    {
        public List<GlobalChallengeStageData> Stages { get; }
        public double CurrentMeters { get; }
        
        public GlobalChallengeProgressViewModel(GlobalChallengeProgressViewModelContractData data)
        {
            CurrentMeters = data.CurrentMeters;
            // ConvertAll builds a new list with one converted stage per contract stage, in the
            // same order; a null Stages list throws.
            Stages = data.Stages.ConvertAll(stage => GlobalChallengeConverter.ConvertToModel(stage));
        }
    }
    
}
