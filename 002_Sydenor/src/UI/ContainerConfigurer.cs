/*
 * Configure leaves the container untouched; it only gives the Mapbox SDK its configuration JSON
 * and runs the web view browser setup.
 */
using Caliburn.Micro;
using Mapbox.Unity;
using Sydenor.Backend.Settings;
using Sydenor.UI.Common.WebBrowser;

namespace Sydenor.UI
{
    internal class ContainerConfigurer : ContainerConfigurerBase
    {
        public override void Configure(SimpleContainer container)
        {
            MapboxAccess.ConfigurationJSON = MapBoxConfiguration.Config;
            WebView.WebBrowserSetup();
        }
    }
}
