/*
 * Turns connection limitation flags into analytics strings. ToContextAnalyticsValue gives the
 * single mp_limitation value used by the completed-activity context. ToAnalyticsValue splits the
 * flags and joins one name per set flag with commas, in the order GetValues yields them.
 */
using System.Collections.Generic;
using System.Linq;
using MPCommon.Messages;
using PeldaRia.Utils;

namespace Sydenor.Backend.Training.Analytics
{
	public static class ConnectionLimitationStatusExtension
	{
		private const string IncomingLimitationGaName = "incomming";
		private const string OutgoingLimitationGaName = "outgoing";
		private const string NoLimitationGaName = "none";

		internal static string ToAnalyticsValue(this ConnectionLimitationStatus thiz) =>
			string.Join(",", thiz.ToSingleValueList().Select(st => st.ToSingleAnalyticsValue()));

		/// <summary>
		/// Keeps each declared value whose flags are all set in thiz, except None. For
		/// Incomming|Outgoing, both single values survive.
		/// </summary>
		private static IEnumerable<ConnectionLimitationStatus> ToSingleValueList(this ConnectionLimitationStatus thiz) =>
			EnumUtils<ConnectionLimitationStatus>.GetValues()
			.Where(eValue => thiz.HasFlag(eValue) && eValue != ConnectionLimitationStatus.None).ToArray();

		private static string ToSingleAnalyticsValue(this ConnectionLimitationStatus type) =>
			type switch {
				ConnectionLimitationStatus.Incomming => IncomingLimitationGaName,
				ConnectionLimitationStatus.Outgoing => OutgoingLimitationGaName,
				_ => NoLimitationGaName
			};

		internal static string ToContextAnalyticsValue(this ConnectionLimitationStatus value) =>
			value switch {
				ConnectionLimitationStatus.None => string.Empty,
				_ when value.HasFlag(ConnectionLimitationStatus.Outgoing) && value.HasFlag(ConnectionLimitationStatus.Incomming) =>
					"outgoing, incomming",
				_ when value.HasFlag(ConnectionLimitationStatus.Incomming) => IncomingLimitationGaName,
				_ => OutgoingLimitationGaName
			};
	}
}
