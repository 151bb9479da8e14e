/*
 * Generic page envelope for a BFF API list response: offset, limit and total counts alongside the
 * items of that page in Data.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Http
{
	public class BffApiOperationPaginationResponse<T>
	{
		[JsonPropertyName("offset")]
		public int Offset { get; set; }
		
		[JsonPropertyName("limit")]
		public int Limit { get; set; }
		
		[JsonPropertyName("total")]
		public int Total { get; set; }
		
		[JsonPropertyName("data")]
		public List<T> Data { get; set; }
	}
}
