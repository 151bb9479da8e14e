using System.Threading.Tasks;

namespace Sydenor.UI.Common.WebBrowser {
    /// <summary>
    /// The page side of a web view that JavaScript calls are sent to.
    /// </summary>
    public interface IWebView {
        Task<string> ExecuteJavaScriptAsync(string js);
    }
}
