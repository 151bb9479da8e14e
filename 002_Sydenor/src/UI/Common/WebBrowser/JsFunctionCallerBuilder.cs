/*
 * Builds a JavaScript call to one named function and runs it in a web view. Parameters are stored
 * as ready-made JavaScript literals: strings are single-quoted and escaped, nullable ints are
 * written bare, null becomes null, and objects become raw JSON or a quoted JSON string. CallAsync
 * joins them into name(a,b); and executes it. It then passes the result to every success callback,
 * or the exception to every error callback, and afterwards clears all state. A second call would
 * therefore start from an empty expression without the function name.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using PeldaRia.Utils.Threading;
using PeldaRia.Logging;
using Sydenor.PeldaRia.ThirdParty.SystemTextJson;
using NLog;

namespace Sydenor.UI.Common.WebBrowser {
    public class JsFunctionCallerBuilder {
        private const string NullValue = "null";

        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private readonly IWebView webView;

        private readonly StringBuilder sb;

        private readonly List<string> fncParams;

        private readonly List<Action<string>> successCallbacks;
        private readonly List<Action<Exception>> errorCallbacks;

        internal JsFunctionCallerBuilder(string functionName, IWebView webView) {
            this.webView = webView;
            fncParams = new List<string>();
            successCallbacks = new List<Action<string>>();
            errorCallbacks = new List<Action<Exception>>();
            sb = new StringBuilder(functionName);
            // The function name and opening parenthesis are written now, and arguments wait in
            // fncParams until CallAsync joins them.
            sb.Append("(");
        }

        public JsFunctionCallerBuilder WithParam(string paramValue) {
            // For example, it's becomes 'it\'s', with the quote escaped inside single quotes.
            return WithParamInternal(paramValue == null ? NullValue : $"'{EscapeJsString(paramValue)}'");
        }

        public JsFunctionCallerBuilder WithParam(int? paramValue) {
            return WithParamInternal(paramValue == null ? NullValue : paramValue.ToString());
        }

        public JsFunctionCallerBuilder WithThen(Action<string> successCallback) {
            successCallbacks.Add(successCallback);
            return this;
        }

        public JsFunctionCallerBuilder WithError(Action<Exception> errorCallback) {
            errorCallbacks.Add(errorCallback);
            return this;
        }

        public JsFunctionCallerBuilder WithJson(object value) {
            // Inserts the JSON unquoted, so the function receives an object; WithJsonAsString
            // quotes it, so the function receives a string.
            return WithParamInternal(JsonUtils.ToJSON(value));
        }

        public JsFunctionCallerBuilder WithJsonAsString(object value) {
            return WithParam(JsonUtils.ToJSON(value));
        }

        public async Task<string> CallAsync() {
            try {
                sb.Append(string.Join(",", fncParams));
                sb.Append(");");
                // The continuation runs the callbacks once the script finishes, before CallAsync
                // hands back the result.
                return await webView.ExecuteJavaScriptAsync(sb.ToString()).ContinueWith(task => {
                    if (task.IsCanceled || task.IsFaulted) {
                        CallAllErrorCallback(task.Exception);
                    } else {
                        CallAllSuccessCallback(task.Result);
                    }

                    return task.Result;
                });
            } catch (Exception ex) {
                // Any failure here is logged and yields null instead of propagating.
                Log.Warn(ex, "Can not call JS function: [{JavaScripts}], cause: {Message}", sb, ex.Message);
                return null;
            } finally {
                // CleanUp runs after the awaited call completes, on success and on failure alike.
                CleanUp();
            }
        }

        public void Call() {
            // Call returns nothing, so WithThen callbacks are the only way to get the result.
            CallAsync().AsyncCall<string>();
        }

        private void CallAllErrorCallback(Exception ex) {
            foreach (var callback in errorCallbacks) {
                callback(ex);
            }
        }

        private void CallAllSuccessCallback(string result) {
            foreach(var callback in successCallbacks) {
                callback(result);
            }
        }

        private JsFunctionCallerBuilder WithParamInternal(string paramValue) {
            fncParams.Add(paramValue);
            return this;
        }

        private static string EscapeJsString(string value) {
            // Backslashes are escaped first, so the backslashes added for quotes and line breaks
            // are not doubled again.
            return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        private void CleanUp() {
            sb.Clear();
            fncParams.Clear();
            successCallbacks.Clear();
            errorCallbacks.Clear();
        }
    }
}
