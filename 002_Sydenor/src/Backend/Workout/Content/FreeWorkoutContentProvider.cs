/*
 * Builds the free-workout detail page from three registered addresses: the page itself, its header
 * and its action buttons. For the page, it requests two child containers by adding component names
 * to the page address, then wraps them with a static background. The header and the buttons each
 * build a view model from the user's Ftp and a route id. The route id is the first route among the
 * home featured tiles, else the first recommended free-workout route, else a fixed id. Failures in
 * either route lookup are logged as warnings and do not stop the page from building.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.FeaturedContent;
using Sydenor.Backend.Recommendation;
using Sydenor.Backend.User;
using Sydenor.Backend.Workout.Model;

namespace Sydenor.Backend.Workout.Content
{
    public class FreeWorkoutContentProvider : SubContentProvider
    {
        /// <summary>
        /// Static image path used only in the page container's metadata.
        /// </summary>
        private const string BackgroundPath = "Images/Design3/FreeWorkout/free-workout-detail-background";

        private readonly IUserProfileManager userProfileManager;
        private readonly RecommendationManager recommendationManager;
        private readonly IFeaturedContentManager featuredContentManager;

        public FreeWorkoutContentProvider(IUserProfileManager userProfileManager,
            RecommendationManager recommendationManager,
            IFeaturedContentManager featuredContentManager)
        {
            this.userProfileManager = userProfileManager;
            this.recommendationManager = recommendationManager;
            this.featuredContentManager = featuredContentManager;
        }

        protected override void SetSupportedContent()
        {
            // Only the page factory forwards the cancellation token; the header and button
            // factories ignore it and the second argument.
            AddContainerSupport(
                AddressRegistry.DetailAddress.FreeWorkout.Page,
                async (addr, _, ct) => await CreateFreeWorkoutDetailContentContainer(addr, ct));

            // The header and the buttons each call GetFreeWorkoutViewModel on their own, so the
            // user and route lookups run once per container.
            AddContainerSupport(
                AddressRegistry.DetailAddress.FreeWorkout.Header,
                async (addr, _, _) => ContentContainerFactory.CreateDetailPageHeader(addr, await GetFreeWorkoutViewModel()));

            AddContainerSupport(
                AddressRegistry.DetailAddress.FreeWorkout.ActionButtons,
                async (addr, _, _) => ContentContainerFactory.CreateDetailPageButtons(addr, await GetFreeWorkoutViewModel()));
        }

        /// <summary>
        /// The user lookup is outside any try block, so a failure there reaches the caller, unlike
        /// the two route lookups.
        /// </summary>
        private async Task<FreeWorkoutViewModel> GetFreeWorkoutViewModel()
        {
            var user = await userProfileManager.GetUserAsync();

            var routeId = await GetRouteOfTheDayId();
            if (routeId == null)
            {
                try
                {
                    var recommendedRoutes = await recommendationManager.GetFreeWorkoutRoutesAsync();
                    // An empty recommendation list leaves routeId null, the same as a thrown
                    // error.
                    routeId = recommendedRoutes.FirstOrDefault()?.Id;
                }
                catch (Exception e)
                {
                    Log.Warn(e, "Could not get recommended route for free workout.");
                }
            }

            // Example: with no route tile and no recommendation, the view model gets route 89270.
            return new FreeWorkoutViewModel(user.Ftp, routeId ?? 89270);
        }

        private async Task<int?> GetRouteOfTheDayId()
        {
            try
            {
                var featuredContent = await featuredContentManager.GetHomeFeaturedTiles(false);
                // Takes the first tile whose Content is RouteContractData and reads its Id; it is
                // null if no tile matches.
                return (featuredContent.FirstOrDefault(ft => ft.Content is ArApp.Bff.Model.Response.RouteContractData)?.Content as ArApp.Bff.Model.Response.RouteContractData)
                    ?.Id;
            }
            catch (Exception e)
            {
                Log.Warn(e, "Featured content could not be loaded.");
            }

            return null;
        }

        private async Task<PageCompositeContentContainer> CreateFreeWorkoutDetailContentContainer(
            IAddressable address,
            CancellationToken ct = default)
        {
            // Any address that is not a FreeWorkoutDetailScreenAddress, including null, throws
            // here before any child is built.
            var addr = address as FreeWorkoutDetailScreenAddress ?? throw new ArgumentException(
                $"The container factory method does not support given address: {address}!");

            var metaData = new ContentContainerMetaData(
                backgroundImage: new BackgroundImageViewModel(BackgroundPath,
                    BackgroundImageViewModel.BackgroundType.Static, false));

            // The header is awaited before the action buttons, so the children are created and
            // listed in that order.
            var containers = new List<IContentContainer>
            {
                await GetContentContainerAsync(address.WithComponent("HeaderContainerId"), ct: ct),
                await GetContentContainerAsync(address.WithComponent("ActionButtonsContainerId"), ct: ct)
            };

            return new PageCompositeContentContainer(addr, containers, metaData);
        }
    }
}
