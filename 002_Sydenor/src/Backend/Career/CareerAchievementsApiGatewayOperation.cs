using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using Sydenor.Backend.Achievement;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Career
{
    /// <summary>
    /// Authenticated GET of the rider's achievements with their goals and progress, with a 10-second timeout. The
    /// achievement's members are fields, so they are read as the local store reads them.
    /// </summary>
    public class CareerAchievementsApiGatewayOperation : BaseAuthApiGatewayOperation<List<CareerAchievementData>>
    {
        private const string FeatureUriPath = "/career/achievements";

        public CareerAchievementsApiGatewayOperation(
            CancellationToken cancellationToken = default) : base(HttpMethod.Get, $"{FeatureUriPath}", cancellationToken: cancellationToken)
        {
            Timeout = TimeSpan.FromSeconds(10);
        }

        protected override List<CareerAchievementData> ParseResponseData(string jsonData) =>
            string.IsNullOrWhiteSpace(jsonData) ? null : JsonSerializer.Deserialize<List<CareerAchievementData>>(jsonData, new JsonSerializerOptions { IncludeFields = true });
    }
}
