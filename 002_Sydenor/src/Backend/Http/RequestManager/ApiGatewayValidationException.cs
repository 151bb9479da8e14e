/*
 * Exception for an API gateway response that failed validation. It carries the parsed
 * ApiGatewayValidationError alongside the status code, message and raw body that it hands to the
 * base exception.
 */
using System;
using System.Net;
using Sydenor.Backend.Api;
using Sydenor.Backend.Http.RequestManager.Model;

namespace Sydenor.Backend.Http.RequestManager.Exceptions
{
	public class ApiGatewayValidationException : BaseWrongApiResponseException
	{
		public ApiGatewayValidationError Error { get; }
		
		public ApiGatewayValidationException(HttpStatusCode httpStatusCode, ApiGatewayValidationError error,
			string message = null, string rawResponseContent = null, Exception innerException = null)
			: base(message, httpStatusCode, rawResponseContent, innerException)
		{
			Error = error;
		}
	}
}
