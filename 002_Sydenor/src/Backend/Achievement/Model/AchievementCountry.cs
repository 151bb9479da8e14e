/*
 * Immutable pair of a country code and a flag for whether the user has visited it, both set in the
 * constructor.
 */
namespace Sydenor.Backend.Achievement.Model
{
    public class AchievementCountry
    {
        public string Code
        {
            get;
        }

        public bool VisitedByTheUser
        {
            get;
        }
        

        public AchievementCountry(string code, bool visitedByTheUser)
        {
            Code = code;
            VisitedByTheUser = visitedByTheUser;
        }
    }
}
