/*
 * Lists the setting categories with explicit values zero to 22. Because the numbers are explicit,
 * reordering the members leaves each stored number unchanged. Unknown is zero, so an unset value
 * reads as Unknown.
 */
namespace Sydenor.Backend.Settings
{
    public enum SettingsType
    {
        Unknown = 0,
        RideScreenCustomization = 1,
        WorkoutScreenCustomization = 2,
        MenuUiScale = 3,
        Sounds = 4,
        Language = 5,
        Downloads = 6,
        Panorama = 7,
        RideNext = 8,
        EnableWarmupCooldown = 9,
        AutoSnapshots = 10,
        SaveWarmupCooldown = 11,
        EnableWifiSensor = 12,
        OnScreenVirtualShifting = 13,
        AppleHealth = 14,
        GhostRiders = 15,
        RealityLevel = 16,
        CameraDistance = 17,
        HideOthers = 18,
        RouteSegments = 19,
        GraphicsQuality = 20,
        VideoQuality = 21,
        VideoHwAcceleration = 22,
    }
}
