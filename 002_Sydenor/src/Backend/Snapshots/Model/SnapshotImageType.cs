/*
 * Snapshot is zero, the default image type.
 */
namespace Sydenor.Backend.Snapshots.Model
{
    public enum SnapshotImageType
    {
        Snapshot = 0,
        AutoSnapshot = 1,
        LevelUp = 2,
        PersonalRecord = 3,
        RouteSegmentAccomplishment = 4
    }
}
