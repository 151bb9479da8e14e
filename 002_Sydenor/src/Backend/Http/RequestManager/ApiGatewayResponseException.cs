using System;
using System.Net;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Http.RequestManager
{
	/// <summary>
	/// The API gateway answered with an error status that carries no validation error.
	/// </summary>
	public class ApiGatewayResponseException : BaseWrongApiResponseException
	{
		public ApiGatewayResponseException(HttpStatusCode httpStatusCode, string message = null, string rawResponseContent = null, Exception innerException = null)
			: base(message, httpStatusCode, rawResponseContent, innerException)
		{
		}
	}
}
