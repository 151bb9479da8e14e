/*
 * Serves detail pages for power-control and slope-control workouts, each made of a header and
 * action buttons over a static background image. The header and button view models need a route
 * id, which is resolved on every request: first the first route found among the home featured
 * tiles, then the first recommended control-workout route, then a fixed id. The power variant also
 * carries the user's FTP from the profile. Page factories check the address type, request the two
 * child containers by component address, and wrap them in a composite.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.ContentProvider;
using static Sydenor.Backend.ContentProvider.AddressRegistry;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Recommendation;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Model;
using Sydenor.Backend.Workout.ControlWorkout.Model;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.FeaturedContent;
using Sydenor.Backend.Route.Model;

namespace Sydenor.Backend.Workout.ControlWorkout.Content
{
    public class ControlWorkoutContentProvider : SubContentProvider
    {
        private readonly IUserProfileManager userProfileManager;
        private readonly RecommendationManager recommendationManager;
        private readonly IFeaturedContentManager featuredContentManager;

        private const string PowerControlWorkoutBackgroundPath =
            "Images/Design3/ControlWorkout/power-control-workout-detail-background";

        private const string SlopeControlWorkoutBackgroundPath =
            "Images/Design3/ControlWorkout/slope-control-workout-detail-background";

        public ControlWorkoutContentProvider(IUserProfileManager userProfileManager, RecommendationManager recommendationManager, IFeaturedContentManager featuredContentManager)
        {
            this.userProfileManager = userProfileManager;
            this.recommendationManager = recommendationManager;
            this.featuredContentManager = featuredContentManager;
        }

        protected override void SetSupportedContent()
        {
            // Page factories pass the cancellation token through; the header and button factories
            // discard it and build view models without it.
            AddContainerSupport(DetailAddress.ControlWorkout.PowerControlWorkout.Page,
                async (addr, _, ct) =>
                    await CreateDetailContentContainer<PowerControlWorkoutDetailScreenAddress>(addr,
                        PowerControlWorkoutBackgroundPath, ct));
            AddContainerSupport(DetailAddress.ControlWorkout.PowerControlWorkout.Header,
                async (addr, _, _) =>
                    ContentContainerFactory.CreateDetailPageHeader(addr, await GetPowerControlWorkoutViewModel()));
            AddContainerSupport(DetailAddress.ControlWorkout.PowerControlWorkout.ActionButtons,
                async (addr, _, _) =>
                    ContentContainerFactory.CreateDetailPageButtons(addr,
                        await GetPowerControlWorkoutViewModel()));

            AddContainerSupport(DetailAddress.ControlWorkout.SlopeControlWorkout.Page,
                async (addr, _, ct) =>
                    await CreateDetailContentContainer<SlopeControlWorkoutDetailScreenAddress>(addr,
                        SlopeControlWorkoutBackgroundPath, ct));
            AddContainerSupport(DetailAddress.ControlWorkout.SlopeControlWorkout.Header,
                async (addr, _, _) =>
                    ContentContainerFactory.CreateDetailPageHeader(addr, await GetSlopeControlWorkoutViewModel()));
            AddContainerSupport(DetailAddress.ControlWorkout.SlopeControlWorkout.ActionButtons,
                async (addr, _, _) =>
                    ContentContainerFactory.CreateDetailPageButtons(addr, await GetSlopeControlWorkoutViewModel()));
        }

        /// <summary>
        /// Awaits the user profile first and then the route lookup, one after the other.
        /// </summary>
        private async Task<PowerControlWorkoutViewModel> GetPowerControlWorkoutViewModel()
        {
            var user = await userProfileManager.GetUserAsync();
            var routeId = await GetControlWorkoutRoute();
            
            return new PowerControlWorkoutViewModel(user.Ftp, routeId);
        }

        private async Task<SlopeControlWorkoutViewModel> GetSlopeControlWorkoutViewModel()
        {
            var routeId = await GetControlWorkoutRoute();
            return new SlopeControlWorkoutViewModel(routeId);
        }

        /// <summary>
        /// Each source's failure is logged and swallowed so resolution falls through. Example: if
        /// the featured tiles contain no RouteContractData, routeId stays null and the
        /// recommendation step runs; if that list is empty, FirstOrDefault yields null and the
        /// constant is returned.
        /// </summary>
        private async Task<int> GetControlWorkoutRoute()
        {
            int? routeId = null;
            
            try
            {
                var featuredContent = await featuredContentManager.GetHomeFeaturedTiles();
                // Only the first tile whose content is a RouteContractData counts; its Id becomes
                // the route id.
                var featuredControlWorkout = featuredContent
                    .FirstOrDefault(ft => ft.Content is RouteContractData);

                var params1 = featuredControlWorkout?.Content as RouteContractData;
                routeId = params1?.Id;
            }
            catch (Exception e)
            {
                Log.Warn(e, "Free workout route fetch - Featured content could not be loaded.");
            }

            // A route from the featured tiles wins, and recommendations are not queried then.
            if (routeId != null)
                return routeId.Value;

            try
            {
                var recommendedRoutes =  await recommendationManager.GetControlWorkoutRoutesAsync();
                routeId = recommendedRoutes.FirstOrDefault()?.Id;
            }
            catch (Exception e)
            {
                Log.Warn(e, "Free workout route fetch - Could not get recommended route for free workout.");
            }

            // Last fallback, so the method always returns an id even when both sources fail.
            return routeId ?? 89270;
        }
        
        /// <summary>
        /// T must be the typed screen address for this page; any other address throws
        /// ArgumentException. Children are requested with the untyped address, while the typed one
        /// becomes the composite's address.
        /// </summary>
        private async Task<PageCompositeContentContainer> CreateDetailContentContainer<T>(IAddressable address,
            string backgroundPath, CancellationToken ct = default) where T : IAddressable
        {
            T addr;
            if (address is T value)
                addr = value;
            else
                throw new ArgumentException($"The container factory method does not support given address: {address}!");

            // The background is a static image from a fixed path, unlike pages that take their
            // image from content data.
            var backgroundData =
                new BackgroundImageViewModel(backgroundPath, BackgroundImageViewModel.BackgroundType.Static);

            var meta = new ContentContainerMetaData(null, null, backgroundData);

            var containers = new[]
            {
                await GetContentContainerAsync(address.WithComponent("HeaderContainerId"),
                    ct: ct),
                await GetContentContainerAsync(
                    address.WithComponent("ActionButtonsContainerId"), ct: ct),
            }.ToList();

            return new PageCompositeContentContainer(addr, containers, meta);
        }
    }
}
