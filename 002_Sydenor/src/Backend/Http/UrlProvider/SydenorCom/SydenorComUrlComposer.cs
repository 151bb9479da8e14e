/*
 * Describes the public web site as a portal with a base address. ComposeAuthUrlAsync hands every
 * target back unchanged, so links to this site never gain extra parameters.
 */
using System;
using System.Threading.Tasks;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Http.UrlProvider.SydenorCom
{
    /// <summary>
    /// The public web site: no page there needs the user.
    /// </summary>
    public class SydenorComUrlComposer : ISydenorUrlComposer
    {
        public SydenorPortal Portal => SydenorPortal.SydenorCom;

        public Uri BaseUri => new Uri(AppConfig.SydenorComUrl);

        /// <summary>
        /// Completes at once with the very same Uri; no request is made.
        /// </summary>
        public Task<Uri> ComposeAuthUrlAsync(Uri target) => Task.FromResult(target);
    }

    public static class SydenorComPublicUrl
    {
        public static readonly SydenorPublicUrl SpotlightDetail = new SydenorPublicUrl(SydenorPortal.SydenorCom, "/spotlight/{0}");
    }
}
