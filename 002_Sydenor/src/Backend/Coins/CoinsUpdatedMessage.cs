/*
 * Message carrying the wallet balance after it has changed.
 */
namespace Sydenor.Backend.Coins
{
    public class CoinsUpdatedMessage
    {
        public int NewAmount { get; }

        public CoinsUpdatedMessage(int newAmount)
        {
            NewAmount = newAmount;
        }
    }
}
