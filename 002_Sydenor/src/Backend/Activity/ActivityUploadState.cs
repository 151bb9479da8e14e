/*
 * None is 0 and the other states count up from 1 in the order declared.
 */
namespace Sydenor.Backend.Activity
{
    public enum ActivityUploadState
    {
        None = 0,
        Pending,
        Uploading,
        Uploaded,
        Success,
        Completed,
        Processed,
        NotAnalyzed,
        Skipped,
        Cancelled,
        DuplicitActivity,
        NotAutenticated,
        Failed,
        Error
    }
}
