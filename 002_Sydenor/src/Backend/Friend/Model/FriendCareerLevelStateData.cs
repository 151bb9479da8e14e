/*
 * Plain model of a friend's career level, holding its identifier, title and badge image URL.
 */
namespace Sydenor.Backend.Friend.Model
{
    public class FriendCareerLevelStateData
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string BadgeUrl { get; set; }
    }
}
