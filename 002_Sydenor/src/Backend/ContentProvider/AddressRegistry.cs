/*
 * Holds precomputed static addresses for screens and for named components on them, grouped into
 * dashboard swim lanes, detail pages and swim-lane detail screens. Each component address comes
 * from its page through WithComponent and a container id string. The same id strings reappear as
 * keys of the swim-lane detail addresses, so the two halves of the registry are linked only by
 * matching text.
 */
using Sydenor.Backend.GlobalChallenge.Content;
using Sydenor.Backend.LongTermChallenge.Content;
using Sydenor.Backend.QuestLog.Content;
using Sydenor.Backend.TrialChallenge.Content;
using Sydenor.Backend.Workout.Content;

namespace Sydenor.Backend.ContentProvider
{
	
	[System.Obsolete("SydenorApp should not know about addresses. The registry has to be removed in the future with one source of truth on BFF side.")]
	public static class AddressRegistry
	{
		public static class DashboardAddress
		{
			public static class NewContentTab
			{
				/// <summary>
				/// Static initializers run in textual order, so each Page field has to stay above
				/// the fields that call Page.WithComponent; if it moved below them, those calls
				/// would see Page still null.
				/// </summary>
				public static readonly DashboardScreenAddress Page =
					new DashboardScreenAddress(DashboardScreenTab.NewContentTab);

				/// <summary>
				/// This id, with its Id suffix, is the same text used for
				/// SwimLaneDetailAddress.NewContentTab.NewAvatarPartItems.
				/// </summary>
				public static readonly IAddressable NewAvatarPartItemsSwimLane =
					Page.WithComponent("NewAvatarPartItemsSwimLaneContainerId");
				
				public static readonly IAddressable NewRoutesSwimLane =
					Page.WithComponent("NewRoutesSwimLaneContainer");

				public static readonly IAddressable NewWorkoutsSwimLane =
					Page.WithComponent("NewWorkoutsSwimLaneContainer");
					
				public static readonly IAddressable NewChallengesSwimLane =
					Page.WithComponent("NewChallengesSwimLaneContainer");
		
				public static readonly IAddressable NewTrainingPlansSwimLane =
					Page.WithComponent("NewTrainingPlansSwimLaneContainer");
			}
		}

		public static class DetailAddress
		{
			public static class GlobalChallenge
			{
				/// <summary>
				/// The global challenge, quest log, trial challenge and control workout pages are
				/// fresh instances, while the long-term challenge and workout pages use a shared
				/// Any address from their type.
				/// </summary>
				public static readonly IScreenAddress Page = new GlobalChalleneDetailScreenAddress();
			}

			public static class LongTermChallenge
			{
				public static readonly IScreenAddress Page = LongTermChallengeDetailScreenAddress.Any;

				/// <summary>
				/// Header and ActionButtons use literal ids, while Map, Progress and Upgrade take
				/// their ids from LongTermChallengeContent constants.
				/// </summary>
				public static readonly IAddressable Header = Page.WithComponent("HeaderContainerId");
				public static readonly IAddressable ActionButtons = Page.WithComponent("ActionButtonsContainerId");
				public static readonly IAddressable Map = Page.WithComponent(LongTermChallengeContent.MapContainerId);
				public static readonly IAddressable Progress = Page.WithComponent(LongTermChallengeContent.ProgressContainerId);
				public static readonly IAddressable Upgrade = Page.WithComponent(LongTermChallengeContent.UpgradeContainerId);
			}

			public static class QuestLog
			{
				public static readonly IScreenAddress Page = new QuestLogDetailScreenAddress();

				public static readonly IAddressable Header =
					Page.WithComponent("HeaderContainerId");

				/// <summary>
				/// HeaderContainerId and DataTableContainerId are reused on several detail pages;
				/// the resulting addresses differ only through the page they are attached to.
				/// </summary>
				public static readonly IAddressable DataTable =
					Page.WithComponent("DataTableContainerId");
			}

			public static class Workout
			{
				public static readonly IScreenAddress Page = WorkoutDetailScreenAddress.Any;

				public static readonly IAddressable ActionButtons =
					Page.WithComponent("ActionButtonsContainerId");
				
				
				public static readonly IAddressable DataTable =
					Page.WithComponent("DataTableContainerId");

				public static readonly IAddressable Graph =
					Page.WithComponent("WorkoutDetailChart");
			}

			public static class TrialChallenge
			{
				public static readonly IScreenAddress Page = new TrialChallengeDetailScreenAddress();
			}

			public static class ControlWorkout
			{
				public static class PowerControlWorkout
				{
					public static readonly IScreenAddress Page = new PowerControlWorkoutDetailScreenAddress();
				}

				public static class SlopeControlWorkout
				{
					public static readonly IScreenAddress Page = new SlopeControlWorkoutDetailScreenAddress();
				}
			}
		}

		public static class SwimLaneDetailAddress
		{
			public static class NewContentTab
			{
				
				/// <summary>
				/// Each swim-lane detail address is keyed by the same container id string as the
				/// matching NewContentTab swim lane above, not by a reference to that field.
				/// </summary>
				public static readonly IScreenAddress NewRoutes =
					new SwimLaneDetailScreenAddress("NewRoutesSwimLaneContainer");
		
				public static readonly IScreenAddress NewWorkouts =
					new SwimLaneDetailScreenAddress("NewWorkoutsSwimLaneContainer");
					
				public static readonly IScreenAddress NewChallenges =
					new SwimLaneDetailScreenAddress("NewChallengesSwimLaneContainer");
		
				public static readonly IScreenAddress NewTrainingPlans =
					new SwimLaneDetailScreenAddress("NewTrainingPlansSwimLaneContainer");

				public static readonly IScreenAddress NewAvatarPartItems =
					new SwimLaneDetailScreenAddress("NewAvatarPartItemsSwimLaneContainerId");
			}
		}
	}
}
