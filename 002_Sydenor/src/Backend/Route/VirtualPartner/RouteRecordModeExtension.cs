/*
 * Turns a string into a RouteRecordMode after lowercasing it. "timetrial" and "TimeTrial" both
 * give TimeTrial and "normal" gives Normal, while null or any other text gives Unspecified.
 */
using System;

namespace Sydenor.Backend.Route.VirtualPartner
{
	public static class RouteRecordModeExtension
	{
		public const string TimeTrialStringValue = "timetrial";
		public const string NormalTrialStringValue = "normal";

		public static RouteRecordMode ParseFromString(string value)
		{
			return value?.ToLower() switch
			{
				TimeTrialStringValue => RouteRecordMode.TimeTrial,
				NormalTrialStringValue => RouteRecordMode.Normal,
				_ => RouteRecordMode.Unspecified
			};
		}
	}
}
