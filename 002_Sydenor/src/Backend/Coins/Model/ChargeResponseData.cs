/*
 * Charge response with the balance under "balance"; if that field is absent, the default object
 * remains, with Amount 0.
 */
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Coins.Model
{
    public class ChargeResponseData
    {
        [JsonPropertyName("balance")]
        public BalanceResultData BalanceResult { get; set; } = new BalanceResultData();
    }
}
