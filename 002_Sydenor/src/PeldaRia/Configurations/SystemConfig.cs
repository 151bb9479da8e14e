using UnityEngine;

namespace PeldaRia.Configurations
{
    /// <summary>
    /// What the running build is: editor, and the DEBUG and DEVELOPMENT_BUILD compile symbols.
    /// </summary>
    public static class SystemConfig
    {
        public static bool IsEditor => Application.isEditor;

#if DEBUG
        public const bool IsDebugBuildMacro = true;
#else
        public const bool IsDebugBuildMacro = false;
#endif

#if DEVELOPMENT_BUILD
        public const bool IsDevBuildMacro = true;
#else
        public const bool IsDevBuildMacro = false;
#endif
    }
}
