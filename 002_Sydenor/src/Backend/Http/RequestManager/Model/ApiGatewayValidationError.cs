/*
 * Holds the JSON error body of a rejected gateway request: a code, a description and optional
 * per-field errors. ToString joins them into one line for logs and messages.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Http.RequestManager.Model
{
    /// <summary>
    /// The body of a rejected gateway request.
    /// </summary>
    public class ApiGatewayValidationError
    {
        [JsonPropertyName("code")]
        public string Code { get; set; }

        [JsonPropertyName("description")]
        public string Message { get; set; }

        [JsonPropertyName("errors")]
        public List<ApiGatewayValidationErrorData> Errors { get; set; }

        /// <summary>
        /// Example: code E1, description Bad and one error F with message x give "E1: Bad [F: x]";
        /// without errors the brackets are left out.
        /// </summary>
        public override string ToString() =>
            $"{Code}: {Message}" + (Errors == null ? "" : " [" + string.Join(", ", Errors.ConvertAll(e => $"{e.Code}: {e.Message}")) + "]");
    }
}
