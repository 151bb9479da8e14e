/*
 * JSON shape of one validation error: a code string, plus a message read from the "description"
 * property.
 */
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Http.RequestManager.Model
{
	public class ApiGatewayValidationErrorData
	{
		[JsonPropertyName("code")]
		public string Code { get; set; }
		
		[JsonPropertyName("description")]
		public string Message { get; set; }
	}
}
