/*
 * Exception for an unexpected API response whose text form shows only the numeric status code and
 * the raw body.
 */
using System;
using System.Net;

namespace Sydenor.Backend.Api
{
	public class ApiWrongResponseException : BaseWrongApiResponseException
	{
		#region Constructors

		public ApiWrongResponseException(string message, HttpStatusCode statusCode, string rawResponseContent = null, Exception innerException = null) : base(message, statusCode, rawResponseContent, innerException)
		{
		}

		#endregion

		public override string ToString()
		{
			// For status NotFound this gives "Code: 404, Message: " followed by the body, or
			// nothing after it when the body is null.
			return $"Code: {(int)this.HttpStatusCode}, Message: {this.RawResponseContent}";
		}
	}
}
