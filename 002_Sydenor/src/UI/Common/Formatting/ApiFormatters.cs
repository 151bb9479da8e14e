/*
 * Wraps API data models in small formatter classes whose properties each return a new
 * ApiBaseFormatters instance built from that data. Nothing is cached, so every read recomputes its
 * sums and counts. Constructors only store the reference they receive, so a null argument fails
 * later, on the first property that reads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.GlobalChallenge.Model;
using Sydenor.Backend.LongTermChallenge.Model;
using Sydenor.Backend.QuestLog.Model;
using Sydenor.Backend.TrialChallenge.Model;
using Sydenor.Backend.WeeklyGoal.Model;

namespace Sydenor.UI.Common.Formatting
{
	public static class ApiFormatters
	{
		public class FriendFormatter
		{
			private readonly string data;

			/// <summary>
			/// Unlike the others, this formatter wraps a bare country-code string rather than a
			/// model, and CountryCode passes false as the second argument.
			/// </summary>
			public FriendFormatter(string countryCode)
			{
				data = countryCode;
			}

			public ApiBaseFormatter CountryCode =>
				new ApiBaseFormatters.CountryCode(data, false);
		}

		public class GlobalChallengeFormatter
		{
			private readonly GlobalChallengeData data;

			public GlobalChallengeFormatter(GlobalChallengeData data)
			{
				this.data = data;
			}

			public ApiBaseFormatter JoinedRiders =>
				new ApiBaseFormatters.RegisteredUsers(data.RegisteredUsersCount);

			/// <summary>
			/// Joined ignores the wrapped data and builds the same kind of formatter on every read.
			/// </summary>
			public ApiBaseFormatter Joined =>
				new ApiBaseFormatters.Joined();
		}

		public class LongTermChallengeFormatter
		{
			private readonly LongTermChallengeData data;

			public LongTermChallengeFormatter(LongTermChallengeData data)
			{
				this.data = data;
			}

			public ApiBaseFormatter JoinedRiders =>
				new ApiBaseFormatters.RegisteredUsers(data.RegisteredUsersCount);

			public ApiBaseFormatter Joined =>
				new ApiBaseFormatters.Joined();

			public ApiBaseFormatter Progress =>
				new ApiBaseFormatters.LongTermChallengeProgress(data);
		}

		public class WeeklyGoalsFormatter
		{
			private readonly List<WeeklyGoalData> data;
			private readonly AllGoalsRewardData rewardData;

			public WeeklyGoalsFormatter(List<WeeklyGoalData> data, AllGoalsRewardData rewardData)
			{
				this.data = data;
				this.rewardData = rewardData;
			}

			public ApiBaseFormatter Progress =>
				new ApiBaseFormatters.WeeklyGoalsProgress(data);

			/// <summary>
			/// Coins and Experience add the per-goal totals to the all-goals reward; for example,
			/// goals worth 10 and 20 coins with a reward of 50 give 80. An empty list yields the
			/// reward alone.
			/// </summary>
			public ApiBaseFormatter Coins => new ApiBaseFormatters.Coins(
				data.Sum(x => x.CoinsForCompletion) + rewardData.CoinsForCompletion);

			public ApiBaseFormatter Experience => new ApiBaseFormatters.Experience(
				data.Sum(x => x.ExperienceForCompletion) + rewardData.ExperienceForCompletion);
		}

		public class TrialChallengeFormatter
		{
			private readonly TrialChallengeItem data;

			public TrialChallengeFormatter(TrialChallengeItem data)
			{
				this.data = data;
			}

			public ApiBaseFormatter SegmentCount =>
				new ApiBaseFormatters.SegmentCount(data.Tasks.Count);

			public ApiBaseFormatter Progress =>
				new ApiBaseFormatters.TrialChallengeProgress(data);
		}


		public class QuestLogFormatter
		{
			private readonly QuestLogViewModel data;

			public QuestLogFormatter(QuestLogViewModel data)
			{
				this.data = data;
			}

			public ApiBaseFormatter Coins =>
				new ApiBaseFormatters.Coins(data.Data.Sum(x=>x.Coins));

			/// <summary>
			/// Entries whose UnlockedAt is later than DateTime.MinValue count as unlocked, so 3 of
			/// 5 gives "3/5" and an empty list gives "0/0"; Data is read twice to build the string.
			/// </summary>
			public ApiBaseFormatter Progress => new ApiBaseFormatters.SegmentsProgress(
				$"{data.Data.Count(q=>q.UnlockedAt>DateTime.MinValue)}/{data.Data.Count}");
		}
	}
}
