/*
 * Holds one row of the features list: its type, its display name and its chosen value, which is
 * null until set and which the controller updates in place when a value is picked.
 */
namespace Sydenor.UI.Device.ClassicTrainers
{
    public class TrainerFeature
    {
        public TrainerFeatureType TrainerFeatureType { get; }
        public string FeatureName { get; }
        public string SelectedValue { get; set; }
        
        public TrainerFeature(TrainerFeatureType trainerFeatureType, string featureName, string selectedValue = null)
        {
            TrainerFeatureType = trainerFeatureType;
            FeatureName = featureName;
            SelectedValue = selectedValue;
        }
    }
}
