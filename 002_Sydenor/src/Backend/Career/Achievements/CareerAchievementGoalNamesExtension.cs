/*
 * Maps each achievement goal enum value to a fixed camel-case key and back. For the four named
 * goals the two methods round-trip exactly. Any other value falls through to a fallback: the
 * string "unknown" going one way, and Unknown going the other.
 */
namespace Sydenor.Backend.Career.Achievements;

public static class CareerAchievementGoalNamesExtension
{
	/// <summary>
	/// The Unknown member and any unnamed enum value both map to "unknown", which maps back to
	/// Unknown.
	/// </summary>
	public static string ConvertToString(this CareerInAppUpdateableAchievementsGoals thiz) => thiz switch
	{
		CareerInAppUpdateableAchievementsGoals.DistanceInMeters => "distanceInMeters",
		CareerInAppUpdateableAchievementsGoals.ElevationInMeters => "elevationInMeters",
		CareerInAppUpdateableAchievementsGoals.KCalBurned => "kilocaloriesBurned",
		CareerInAppUpdateableAchievementsGoals.MovingTimeInSeconds => "movingTimeInSeconds",
		_ => "unknown",
	};

	/// <summary>
	/// Matching is exact and case-sensitive, so "DistanceInMeters" or a null string yields Unknown.
	/// </summary>
	public static CareerInAppUpdateableAchievementsGoals ToAchievementGoalName(this string name) => name switch
	{
		"distanceInMeters" => CareerInAppUpdateableAchievementsGoals.DistanceInMeters,
		"elevationInMeters" => CareerInAppUpdateableAchievementsGoals.ElevationInMeters,
		"kilocaloriesBurned" => CareerInAppUpdateableAchievementsGoals.KCalBurned,
		"movingTimeInSeconds" => CareerInAppUpdateableAchievementsGoals.MovingTimeInSeconds,
		_ => CareerInAppUpdateableAchievementsGoals.Unknown,
	};
}
