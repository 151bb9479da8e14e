/*
 * Reads the user's Firebase UID and the route id from either of two activity data shapes,
 * switching on the concrete type so callers need not know which one they hold.
 */
using Sydenor.Backend.Activity.Model.DataContainer;
using Sydenor.Backend.Activity.Model.Upload;

namespace Sydenor.Backend.Activity.Model
{
    public static class ActivityDataAdapter
    {
        public static string GetFirebaseUid(IActivityData activity)
        {
            return activity switch
            {
                ActivityData data => data.User.FirebaseUid,
                ActivityUploadData uploadData => uploadData.User.FirebaseUid,
                _ => null
            };
        }

        public static int GetRouteId(IActivityData activity)
        {
            // An upload carries its route id as text, so a missing route, null id or non-numeric
            // id gives 0, the same as an unknown type.
            return activity switch
            {
                ActivityData data => data.RouteId,
                ActivityUploadData uploadData => int.TryParse(uploadData.Route?.Id, out var id) ? id : 0,
                _ => 0
            };
        }
    }
}
