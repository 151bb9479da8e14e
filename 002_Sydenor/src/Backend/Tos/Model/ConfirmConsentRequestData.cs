/*
 * JSON request body carrying the term id as termId.
 */
using System.Text.Json.Serialization;


namespace Sydenor.Backend.Tos.Model
{
    public class ConfirmConsentRequestData
    {
        [JsonPropertyName("termId")]
        public int TermId { get; set; }
    }
}
