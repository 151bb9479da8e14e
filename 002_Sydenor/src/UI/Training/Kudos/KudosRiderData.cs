/*
 * Ties a pooled rider-marker image to the sender's uid and remaining seconds.
 */
#nullable enable
using PeldaRia.UI;

namespace Sydenor.UI.Training.Kudos
{
    public class KudosRiderData
    {
        public string FirebaseUid { get; set; } = null!;
        public UIImage View { get; set; } = null!;
        public float Lifetime { get; set; }
    }
}
