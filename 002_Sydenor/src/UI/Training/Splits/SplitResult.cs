/*
 * Mutable display copy of one rider's split result, so the controller can rewrite Position for a
 * row without changing the backend data it came from.
 */
using System;
using Sydenor.Backend.Route.Detail;

namespace Sydenor.UI.Training.Splits
{
    public class SplitResult
    {
        public string FirebaseUid;
        public int Position;
        public TimeSpan Time;
        public string NameShort;
        public string NameLong;
        public string UserAvatarUrl;

        public SplitResult(UserSplitResultData data)
        {
            FirebaseUid = data.FirebaseUid;
            Position = data.Position;
            Time = data.Time;
            NameShort = data.NameShort;
            NameLong = data.NameLong;
            UserAvatarUrl = data.UserAvatarUrl;
        }
    }
}
