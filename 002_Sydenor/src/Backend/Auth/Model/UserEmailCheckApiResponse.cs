/*
 * Holds the single "exists" flag read from an email-check JSON response.
 */
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Auth.Model
{
    public class UserEmailCheckApiResponse
    {
        [JsonPropertyName("exists")]
        public bool Exists { get; set; }
    }
}
