/*
 * Holds one shared static value: a snapshot selection limit of 10.
 */
namespace Sydenor.Backend.Activity
{
    public static class ActivityConstants
    {
        public static int MaxSnapshotsSelectionCount = 10;
    }
}
