/*
 * Turns a go-to deep link into a content container address. The constructor takes the parameters
 * parsed from the URI and requires a path parameter. It then keeps each parameter whose key
 * contains "parameters" and a bracketed name, storing it under that name. The path and the
 * collected pairs become the address.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using ArApp.Bff.Model.Content;
using Sydenor.Backend.Http.DeepLink.Messages;

namespace Sydenor.Backend.ContentProvider.Deeplink
{
    public class GoToAddressDeeplinkMessage : BaseSydenorDeepLinkMessage
    {
        public const string UriHostAction = "go-to";
        private const string PathParameter = "path";
        private const string ParametersParameter = "parameters";

        public ContentContainerAddress Address { get; }

        public GoToAddressDeeplinkMessage(Uri uri) 
            : base(UriHostAction, uri)
        {
            var parameters = ParseParametersFromUri(uri);

            if (!TryGetParameter(parameters, PathParameter, out var path))
            {
                throw new ArgumentException(
                    $"Cannot process deeplink: '{uri.Host}'." +
                    $"Missing parameter: '{PathParameter}' in the url: {uri.OriginalString}");
            }

            // The regex captures the text inside the first square brackets, so a key like
            // parameters[sort] yields sort; keys without brackets are dropped below.
            var regex = new Regex(@"\[([^\]]+)\]", RegexOptions.Compiled);
            
            var parametersDictionary = parameters
                .Where(kvp => kvp.Key.Contains(ParametersParameter, 
                    StringComparison.InvariantCulture))
                .Select(kvp =>
                {
                    var key = regex.Match(kvp.Key);
                    
                    return !key.Success ? null : new
                    {
                        key = key.Groups[1].Value,
                        value = kvp.Value
                    };
                })
                .Where(kvp => kvp != null)
                .ToList();
            
            Address = new ContentContainerAddress(new ContentAddress
            {
                Path = path,
                Parameters = parametersDictionary.ToDictionary(kvp => kvp.key, kvp => kvp.value)
            });
        }
    }
}
