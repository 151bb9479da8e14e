/*
 * Builds the address of one achievement's detail screen, keeping the achievement id both as the
 * address parameter named by AchievementIdParamName and as a typed property.
 */
namespace Sydenor.Backend.ContentProvider
{
    public class AchievementDetailScreenAddress : BaseScreenAddress
    {
        public const string AchievementIdParamName = "achievement-id";

        /// <summary>
        /// Parameterless address of the same screen type, with no achievement id attached.
        /// </summary>
        public static readonly BaseScreenAddress Any = new BasicScreenAddress(ScreenType.AchievementDetailScreen);

        public string AchievementId { get; }

        public AchievementDetailScreenAddress(string achievementId) : base(ScreenType.AchievementDetailScreen, AddressParameters.Builder()
                                                                                                                                 .Add(AchievementIdParamName, achievementId)
                                                                                                                                 .Build())
        {
            AchievementId = achievementId;
        }
    }
}
