/*
 * Drives an altitude chart view on the same object: SetData hands it a route or hides it. For the
 * AltitudeChartView subclass, it also shows a short route hash label when both a feature check and
 * a local user setting allow it. For AR routes the label first shows a loading text, then the hash
 * of the AR file once it is fetched. User data messages keep UnitSystem current, and remote
 * settings changes re-run the hash display for the last route given to SetData.
 */
using Sydenor.Backend.Translation;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.AR;
using Sydenor.Backend.FeatureFlags;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Extensions;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using PeldaRia.Backend.Utils;
using PeldaRia.UI.Controller;
using PeldaRia.Utils;
using PeldaRia.Utils.Units;
using Sydenor.Backend.Route.Detail;

namespace Sydenor.UI.Common.AltitudeChart {
    public class AltitudeChartController : ViewController, IAltitudeChartController,
        IHandle<UserDataChangedMessage>, IHandle<UserSettingsRemoteChangedMessage>, IHandle<UserRefreshedMessage> {
        private ARManager arManager;
        private IUserSettingsManager userSettingsManager;
        private RouteDetail routeDetail;
        private IFeatureManager featureManager;

        protected BaseAltitudeChartView chartView;

        public UnitSystem UnitSystem { get; set; }

        public bool SpectatorMode { get; set; }

        public System.Action<string> RiderPinClickedAction { get; set; }

        public bool CanShowRouteHash =>featureManager.CanShowRouteHash();
        
        protected override void Awake() {
            base.Awake();
            // The view is taken from the same GameObject, so this controller must sit next to a
            // BaseAltitudeChartView.
            chartView = GetComponent<BaseAltitudeChartView>();
            userSettingsManager = IoC.Get<IUserSettingsManager>();
            arManager = IoC.Get<ARManager>();
            featureManager = IoC.Get<IFeatureManager>();
        }

        public virtual async void SetData(RouteDetail route, UnitSystem unitSystem, bool omniMode = false, bool timeTrial = false) {
            // Stored before the null check, so a null route also clears the route that later
            // settings messages would refresh.
            routeDetail = route;
            UnitSystem = unitSystem;
            
            if (route == null) {
                chartView.Hidden = true;
                return;
            }
            
            chartView.Hidden = false;
            chartView.SetRoute(route, timeTrial);
            await ShowRouteHash(route);
        }

        private async Task ShowRouteHash(RouteDetail route) {
            if (!(chartView is AltitudeChartView altitudeChart))
                return;
            // Passing null hides the label in AltitudeChartView.SetRouteHash.
            if (!CanShowRouteHash || !userSettingsManager.GetLocalSettings().ShowRouteHash) {
                altitudeChart.SetRouteHash(null);
                return;
            }
            // Only the first 8 characters of the route's GeoAndVideoHash are shown.
            var geoHash = route.GeoAndVideoHash()[..8];
            if (route.IsAr) {
                // This should display something that no ar file has, so that customers can report it
                altitudeChart.SetRouteHash($"AR: {I18n.Other.Get("routeHashLoadingLabel")} | Geom: {geoHash}");
                var filePath = await arManager.GetARFileAsync(route, CancellationToken.None);
                if (filePath is { }) {
                    // The whole AR file is read into memory and hashed, and only the first 8
                    // characters of its string form are displayed.
                    var data = System.IO.File.ReadAllBytes(filePath);
                    var fullHash = StringUtils.BytesToString(InsecureHasher.Hash(data));
                    var shortHash = fullHash[..8];
                    altitudeChart.SetRouteHash($"AR: {shortHash} | Geom: {geoHash}");
                }
                else {
                    // This should display something that no ar file has, so that customers can report it
                    altitudeChart.SetRouteHash($"AR: {I18n.Other.Get("routeHashFileMissingLabel")} | Geom: {geoHash}");
                }
            }
            else {
                // This should display something that no ar file has, so that customers can report it
                altitudeChart.SetRouteHash($"AR: {I18n.Other.Get("routeHashNotArLabel")} | Geom: {geoHash}");
            }
        }

        public void Handle(UserDataChangedMessage message) {
            UpdateUnitSystem(message.Data.UnitSystem);
        }
        
        public void Handle(UserRefreshedMessage message) {
            UpdateUnitSystem(message.User.UnitSystem);
        }

        /// <summary>
        /// Re-runs the hash display for the stored route so it reflects the current feature check
        /// and local setting.
        /// </summary>
        public async void Handle(UserSettingsRemoteChangedMessage message) {
            if (routeDetail == null) {
                return;
            }
            await ShowRouteHash(routeDetail);
        }

        /// <summary>
        /// Virtual so subclasses can react to unit changes beyond storing the value.
        /// </summary>
        protected virtual void UpdateUnitSystem(UnitSystem unitSystem) {
            UnitSystem = unitSystem;
        }

        /// <summary>
        /// Toggles Active, whereas SetData toggles Hidden; the two are separate properties of the
        /// view.
        /// </summary>
        public void SetVisibility(bool visible) {
            chartView.Active = visible;
        }
    }
}
