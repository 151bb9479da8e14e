/*
 * Immutable text and URL for a QR dialog. Each of the three values must be non-null, or the
 * constructor throws an ArgumentNullException naming it; empty strings are accepted.
 */
using System;

namespace Sydenor.UI.Common.Dialog.QR
{
    public class QRDialogViewModel
    {
        public string Title { get; }
        public string Message { get; }
        public string URL { get; }

        public QRDialogViewModel(string title, string message, string url)
        {
            Title = title ?? throw new ArgumentNullException(nameof(title));
            Message = message ?? throw new ArgumentNullException(nameof(message));
            URL = url ?? throw new ArgumentNullException(nameof(url));   
        }
    }
}
