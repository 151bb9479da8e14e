/*
 * Holds the route filter being edited and answers the filter screen's country and author searches.
 * Country search runs at once against the built-in country list. Author search is debounced: each
 * call cancels the previous token source and shows an in-progress state, and after a one-second
 * wait on a background thread the profile manager is queried. The code then returns to the main
 * thread and hands the results to the screen. Awake must run first, because it fetches the screen
 * component and the profile manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using MPCommon.Messages;
using Sydenor.Backend.Route.Search.Model;
using Sydenor.Backend.Translation;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Model;
using PeldaRia.Utils.Threading;
using UnityEngine;

namespace Sydenor.UI.UIToolkit.Search.RouteSearch
{
    public class RouteSearchFiltersController : UitkScreenController
    {
        public RouteFilterData Filter { get; set; } = RouteFilterData.DefaultState;

        /// <summary>
        /// An empty result that short country queries reuse.
        /// </summary>
        readonly IReadOnlyList<CountryIso3166> emptyCountriesList = new List<CountryIso3166>();

        private RouteSearchFiltersScreen screen;
        private IUserProfileManager userProfileManager;
        /// <summary>
        /// Token source of the latest author search; a new one is made for each query so that only
        /// the newest query can deliver results.
        /// </summary>
        private CancellationTokenSource authorSearchCts;

        protected override void Awake()
        {
            base.Awake();
            this.screen = GetComponent<RouteSearchFiltersScreen>();
            this.userProfileManager = IoC.Get<IUserProfileManager>();
        }

        public void ResetFilter()
        {
            Filter = RouteFilterData.DefaultState;
        }

        /// <summary>
        /// Trimmed queries shorter than two characters give an empty list. A name matches on a
        /// substring, while codes must match exactly: a two-letter query such as "fr" is checked
        /// against two-letter codes, and a three-letter query against three-letter codes.
        /// </summary>
        public void SearchCountries(string searchString)
        {
            searchString = searchString.Trim().ToLowerInvariant();
            if (searchString.Length < 1)
            {
                screen.CountrySearchResults(emptyCountriesList);
                return;
            }

            if (searchString.Length < 2)
            {
                screen.CountrySearchResults(emptyCountriesList);
                return;
            }

            List<CountryIso3166> list = CountryIso3166.Countries.Where(country =>
                    country.Name.ToLowerInvariant().Contains(searchString)
                    || (searchString.Length == 2 && country.TwoLetterCode.ToLowerInvariant() == searchString)
                    || (searchString.Length == 3 && country.ThreeLetterCode.ToLowerInvariant() == searchString))
                .ToList();

            screen.CountrySearchResults(list);
        }

        /// <summary>
        /// Cancels any pending search first, so an earlier, slower request cannot overwrite newer
        /// results. Trimmed queries shorter than three characters reset the screen to State.None.
        /// </summary>
        public void SearchAuthors(string searchString)
        {
            if (authorSearchCts != null)
            {
                authorSearchCts.Cancel();
            }

            searchString = searchString.Trim().ToLowerInvariant();
            if (searchString.Length < 1)
            {
                screen.AuthorSearchResults(new AuthorSearchResults(AuthorSearchResults.State.None));
                return;
            }

            if (searchString.Length < 3)
            {
                screen.AuthorSearchResults(new AuthorSearchResults(AuthorSearchResults.State.None));
                return;
            }

            screen.AuthorSearchResults(new AuthorSearchResults(AuthorSearchResults.State.SearchInProgress));
            authorSearchCts = new CancellationTokenSource();
            // Starts the task without awaiting it, so this method returns at once.
            DebounceAuthorSearch(searchString, authorSearchCts.Token).AsyncCall();
        }

        private async Task DebounceAuthorSearch(string searchString, CancellationToken ct)
        {
            await Awaitable.BackgroundThreadAsync();
            // A cancel during the wait makes Task.Delay throw; the check below covers a cancel
            // that arrives right after the wait ends.
            await Task.Delay(1000, ct);
            if (ct.IsCancellationRequested) return;
            ProcessAuthorSearch(searchString, ct).AsyncCall();
        }

        private async Task ProcessAuthorSearch(string searchStr, CancellationToken ct)
        {
            List<IPublicUserProfile> results = await this.userProfileManager.SearchUser(searchStr, ct);
            // Returns to the main thread before touching the screen, and checks for cancellation
            // after that await so results from a replaced query are dropped.
            await Awaitable.MainThreadAsync();
            if (ct.IsCancellationRequested) return;
            screen.AuthorSearchResults(new AuthorSearchResults(results));
        }

        /// <summary>
        /// A list of profiles tagged with a state: the profile constructor always sets
        /// ResultsReady, and the state constructor leaves the list empty.
        /// </summary>
        public class AuthorSearchResults : List<IPublicUserProfile>
        {
            public enum State { None, SearchInProgress, ResultsReady }
            public State ResultState { get; }

            public AuthorSearchResults(IEnumerable<IPublicUserProfile> profiles) : base(profiles)
            {
                ResultState = State.ResultsReady;
            }

            public AuthorSearchResults(State state)
            {
                this.ResultState = state;
            }
        }
    }
}
