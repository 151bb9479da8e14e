/*
 * Event arguments that carry a single loaded URL as a Uri.
 */
using System;

namespace Sydenor.UI.Common.WebBrowser
{
    public class LoadedUrlEventArgs : EventArgs {
        public Uri Url { get; set; }
    }
}
