/*
 * Wraps an AchievementHeaderViewModel and turns its completion coins and achievement points into
 * ApiBaseFormatter values. Each property read builds a new formatter, and the detail header adds
 * both as attributes.
 */
using Sydenor.Backend.Achievement.Model;
using Sydenor.Backend.User;
using Sydenor.UI.Common.Formatting;
using static Sydenor.UI.Common.Formatting.ApiBaseFormatters;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Achievement.Content
{
    public class AchievementHeaderFormatter
    {
        private readonly AchievementHeaderViewModel data;

        public AchievementHeaderFormatter(AchievementHeaderViewModel data)
        {
            this.data = data;
        }

        public ApiBaseFormatter Coins => new Coins(data.CoinsForCompletion);

        public ApiBaseFormatter AchievementPoints => new Points(data.AchievementPointsForCompletion);
    }
}
