/*
 * Paging window for API requests, which by default starts at offset 0 with a limit of 48 items.
 */
namespace Sydenor.Backend.Api
{
	public class RequestPagination
	{
		#region Constants

		public const int DefaultRequestItemsLimit = 48;

		#endregion

		#region Properties

		public int Offset { get; set; } = 0;
		public int Limit { get; set; } = DefaultRequestItemsLimit;

		#endregion
	}
}
