// Stand-in for the Facebook Unity SDK's settings asset: holds the configured app ids (sign-in itself is not rebuilt).
using System.Collections.Generic;

namespace Facebook.Unity.Settings
{
    public class FacebookSettings
    {
        public static List<string> AppIds { get; set; } = new List<string> { "0" };

        public static int SelectedAppIndex { get; set; }

        public static string AppId => AppIds[SelectedAppIndex];
    }
}
