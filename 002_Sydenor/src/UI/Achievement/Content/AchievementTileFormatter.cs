/*
 * Wraps an AchievementTileViewModel and exposes formatters for its completion coins and
 * achievement points, plus data-free Done and Locked formatters. Every property read creates a
 * fresh instance; nothing is cached.
 */
using Sydenor.Backend.Achievement.Model;
using Sydenor.Backend.User;
using Sydenor.UI.Common.Formatting;
using static Sydenor.UI.Common.Formatting.ApiBaseFormatters;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Achievement.Content
{
    public class AchievementTileFormatter
    {
        private readonly AchievementTileViewModel data;

        public AchievementTileFormatter(AchievementTileViewModel data)
        {
            this.data = data;
        }

        public ApiBaseFormatter Coins => new Coins(data.CoinsForCompletion);

        public ApiBaseFormatter AchievementPoints => new Points(data.AchievementPointsForCompletion);

        public ApiBaseFormatter Done => new Done();

        public ApiBaseFormatter Locked => new Locked();
    }
}
