/*
 * Wallet balance body; the JSON "amount" becomes an int, which is 0 when the field is absent.
 */
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Coins.Model
{
    public class BalanceResultData
    {
        [JsonPropertyName("amount")]
        public int Amount { get; set; }
    }
}
