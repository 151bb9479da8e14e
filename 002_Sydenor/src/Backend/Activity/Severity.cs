namespace Sydenor.Backend.Activity
{
    /// <summary>
    /// How bad a failed activity check is; ActivityBackupController picks its reaction by it.
    /// </summary>
    public enum Severity
    {
        Info,
        Warn,
        Error
    }
}
