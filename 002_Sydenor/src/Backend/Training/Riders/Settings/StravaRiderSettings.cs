/*
 * Settings for an artificial rider tied to a live segment. It holds the segment and an effort, the
 * distance gap to the real rider, a spawn distance, and gender, avatar and colour for display.
 */
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.LiveSegment.Model;
using Sydenor.Backend.Training.LiveSegment;
using Sydenor.Backend.User;
using UnityEngine;

namespace Sydenor.Backend.Training.Riders.Settings
{
    public class StravaRiderSettings : ArtificialRiderSettings
    {
        public TrainingLiveSegment Segment { get; set; }
        
        public LiveSegmentEffort Effort { get; set; }
        
        public double RealRiderDistanceGap { get; set; }
        
        public double SpawnDistance { get; set; }
        public UserGender Gender { get; set; }
        public string AvatarUrl { get; set; }

        public Color UserColor { get; set; }
    }

}
