/*
 * Abstract API exception that carries the HTTP status code and the raw response body of a failed
 * call, next to the message and inner exception given to ApiException.
 */
using System;
using System.Net;

namespace Sydenor.Backend.Api
{
	public abstract class BaseWrongApiResponseException : ApiException
	{
		#region Properties

		public string RawResponseContent { get; }
		public HttpStatusCode HttpStatusCode { get; }

		#endregion

		#region Constructors

		protected BaseWrongApiResponseException(string message, HttpStatusCode statusCode, string rawResponseContent = null, Exception innerException = null) : base(message, innerException)
		{
			// May be null, because the constructor parameter defaults to null.
			RawResponseContent = rawResponseContent;
			HttpStatusCode = statusCode;
		}

		#endregion
	}
}
