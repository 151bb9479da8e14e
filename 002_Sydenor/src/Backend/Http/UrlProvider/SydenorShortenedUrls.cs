/*
 * Short redirect links for the terms of use, third-party notices, the home page, both app stores,
 * a getting-started article, the companion app, and knowledge base pages on anticheat and time
 * sync. They all share one host and differ only in the path.
 */
namespace Sydenor.Backend.Http.UrlProvider
{
    public static class SydenorShortenedUrls
    {
        public const string TermsUrl = "https://links.product.example/terms-of-use";
        
        public const string ThirdPartyUrl = "https://links.product.example/kb-3rd-party";
        
        public const string SydenorComUrl = "https://links.product.example/home";
        
        public const string SydenorPlayUrl = "https://links.product.example/google-play";
        
        public const string SydenorAppStoreUrl = "https://links.product.example/app-store";
        
        public const string KbGetStarted = "https://links.product.example/kb-get-started";
        
        public const string SydenorCompAppUrl = "https://links.product.example/companion-app";

        public const string AnticheatKbUrl = "https://links.product.example/kb-anticheat";

        public const string TimeSyncKbUrl = "https://links.product.example/kb-time-sync";
    }
}
