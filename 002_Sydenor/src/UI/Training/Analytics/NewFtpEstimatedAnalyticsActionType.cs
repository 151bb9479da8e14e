namespace Sydenor.UI.Training.Analytics
{
    /// <summary>
    /// Represents user action during new ftp estimation in training
    /// </summary>
    public enum NewFtpEstimatedAnalyticsActionType
    {
        /// <summary>
        /// Auto mode has only an OK action; save and do-not-save exist only in manual mode.
        /// </summary>
        AutoModeOk, 
        ManualModeSave,
        ManualModeDoNotSave
    }
}
