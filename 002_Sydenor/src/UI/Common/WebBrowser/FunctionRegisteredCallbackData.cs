/*
 * A parsed page message naming a registered callback and its string arguments.
 */
namespace Sydenor.UI.Common.WebBrowser
{
    public class FunctionRegisteredCallbackData
    {
        public string CallbackId { get; set; }
        public string[] CalledParams { get; set; }
    }
}
