/*
 * Immutable pair of a country code and whether the user has visited that country, both set once in
 * the constructor.
 */
using System.Net.Http;
using Sydenor.Backend.Http.RequestManager.DelegationHandler;

namespace Sydenor.Backend.Career.Model
{
    public class AchievementCountry
    {
        public string Code { get; }
        public bool VisitedByTheUser { get; }

        public AchievementCountry(string code, bool visitedByTheUser)
        {
            Code = code;
            VisitedByTheUser = visitedByTheUser;
        }
    }
}
