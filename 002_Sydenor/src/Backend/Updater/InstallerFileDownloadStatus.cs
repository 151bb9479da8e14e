/*
 * States of an installer file download, from None through in progress to Downloaded or Failed.
 */
namespace Sydenor.Backend.Updater
{
    public enum InstallerFileDownloadStatus
    {
        None,
        DownloadInProgress,
        Downloaded,
        Failed
    }
}
