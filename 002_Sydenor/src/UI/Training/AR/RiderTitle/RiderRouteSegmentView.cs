using ArApp.Bff.Model.Response;
using Sydenor.Backend.Training.Riders;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.AR.RiderTitle
{
    /// <summary>
    /// Segment marker above a segment rider; the image depends on the effort type.
    /// </summary>
    public class RiderRouteSegmentView : UIRect
    {
        private UIRawImage image;
        private SegmentRider rider;

        /// <summary>
        /// Property pattern: false when no rider is set or the rider is at the segment finish.
        /// </summary>
        public bool CanBeShown => rider is { IsAtSegmentFinish: false };

        protected override void Initialize()
        {
            base.Initialize();
            Active = false;
        }

        public void Show(SegmentRider newRider)
        {
            // A non-segment rider passes in as null through the "as" cast in Init and just hides
            // the view.
            if (newRider == null)
            {
                Active = false;
                return;
            }

            rider = newRider;
            (string imagePath, Vector2 imageSize) = rider.EffortType switch
            {
                RouteSegmentEffortType.KOM => ("Images/Design3/Training/rrs-kom-ar-indicator", new Vector2(154f, 960f)),
                RouteSegmentEffortType.QOM => ("Images/Design3/Training/rrs-qom-ar-indicator", new Vector2(154f, 960f)),
                RouteSegmentEffortType.BeatMe => ("Images/Design3/Training/rrs-beatme-ar-indicator", new Vector2(286f, 960f)),
                RouteSegmentEffortType.PersonalRecord => ("Images/Design3/Training/rrs-pr-ar-indicator", new Vector2(95f, 960f)),
                _ => (null, Vector2.zero)
            };

            // Unknown effort types hide the view; the rider stays set, so CanBeShown can still be
            // true.
            if (string.IsNullOrEmpty(imagePath))
            {
                Active = false;
                return;
            }

            // Each successful call creates another image child.
            image = Create<UIRawImage>(transform, "image");
            image.Texture = Resources.Load<Texture2D>(imagePath);
            // The view takes the indicator's own size so layout centres it correctly; the widths
            // differ per type.
            Size = imageSize;
            image.Size = imageSize;
            image.Position = Vector2.zero;
            Active = true;
        }
    }
}
