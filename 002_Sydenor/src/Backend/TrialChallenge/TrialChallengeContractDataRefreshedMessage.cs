/*
 * Message object that carries one refreshed trial challenge item, set once in the constructor.
 */
using Sydenor.Backend.TrialChallenge.Model;

namespace Sydenor.Backend.TrialChallenge
{
    public class TrialChallengeContractDataRefreshedMessage
    {
        public TrialChallengeItem Data { get; }
        
        public TrialChallengeContractDataRefreshedMessage(TrialChallengeItem data)
        {
            this.Data = data;
        }
    }
}
