/*
 * Reward kinds; None is last, value 3, so default(RewardType) is Coins, not None.
 */
namespace Sydenor.Backend.LongTermChallenge
{
    public enum RewardType
    {
        Coins,
        Experience,
        Parts,
        None
    }
}
