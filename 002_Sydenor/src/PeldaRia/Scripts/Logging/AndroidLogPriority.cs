namespace PeldaRia.Scripts.Logging
{
    /// <summary>
    /// Numbers match Android log priorities 2 to 7 as used by android.util.Log; do not renumber.
    /// </summary>
    public enum AndroidLogPriority
    {
        /// <summary> Verbose logging. Should typically be disabled for a release apk. </summary>
        VERBOSE = 2,
        /// <summary> Debug logging. Should typically be disabled for a release apk. </summary>
        DEBUG = 3,

        /// <summary> Informational logging. Should typically be disabled for a release apk. </summary>
        INFO = 4,

        /// <summary> Warning logging. For use with recoverable failures. </summary>
        WARN = 5,

        /// <summary> Error logging. For use with unrecoverable failures. </summary>
        ERROR = 6,

        /// <summary> Fatal logging. For use when aborting. </summary>
        ASSERT = 7
    }
}
