/*
 * View model for a whole list of achievements, plus a completed-challenges count that the caller
 * supplies rather than one counted from Data. Unlike the tile models it sets no analytics of its
 * own.
 */
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.ContentProvider.Enums;
using Sydenor.Backend.ContentProvider.Model;
using System.Collections.Generic;

namespace Sydenor.Backend.Career.Achievements.Model;

public class AchievementsViewModel : BaseContentData
{
	public override string ContentId { get; }
	public override ContentDataType DataType { get; }
	public List<CareerAchievementData> Data { get; }
	public int CompletedChallenges { get; }

	public AchievementsViewModel(List<CareerAchievementData> data, int completedChallenges, string recommendationId = "") : base(recommendationId)
	{
		Data = data;
		CompletedChallenges = completedChallenges;

		ContentId = nameof(AchievementsViewModel);
		// This shares the Achievement data type with the single-achievement tile, so ContentId is
		// what tells the two apart.
		DataType = ContentDataType.Achievement;
	}
}
