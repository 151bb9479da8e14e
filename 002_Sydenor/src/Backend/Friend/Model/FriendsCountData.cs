/*
 * Online and offline friend counts with a derived total. Clone makes a shallow copy, which
 * suffices because both fields are ints.
 */
namespace Sydenor.Backend.Friend.Model
{
    public class FriendsCountData
    {
        public int Offline { get; set; }
        public int Online { get; set; }
        public int Total => Offline + Online;

        public FriendsCountData Clone()
        {
            return (FriendsCountData)MemberwiseClone();
        }
    }
}
