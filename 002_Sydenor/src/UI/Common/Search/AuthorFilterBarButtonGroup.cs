/*
 * Builds the author buttons of a search filter bar from the author uid list in a route filter.
 * Each rebuild cancels pending lookups and destroys the previous buttons. It then makes a button
 * at once for each profile the user profile manager already holds, and fetches the other profiles
 * asynchronously. A button from a completed lookup is added and ButtonsRefreshed is raised so the
 * owning bar lays out again. Only buttons whose Active flag is set are exposed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Route.Search.Model;
using Sydenor.Backend.Search;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Model;
using PeldaRia.Utils;
using PeldaRia.Utils.Threading;
using UnityEngine;

namespace Sydenor.UI.Common.Search
{
    public class AuthorFilterBarButtonGroup : FilterBarButtonGroup
    {
        private IUserProfileManager userProfileManager;
        private readonly List<AuthorFilterButtonExtraCrossView> buttons = new List<AuthorFilterButtonExtraCrossView>();
        /// <summary>
        /// Replaced on every AddButtons call; cancelling it tells lookups still running from an
        /// earlier rebuild not to add their buttons.
        /// </summary>
        private CancellationTokenSource cts;

        public AuthorFilterBarButtonGroup()
        {
            userProfileManager = IoC.Get<IUserProfileManager>();
            Slug = "authors";
        }

        public override void UpdateButtons(ISearchFilterData filterState, bool showOnlyCheckedTags)
        {
            // Cancel first so pending CreateAuthorButtonAsync calls skip adding stale buttons; if
            // the state is not a RouteFilterData the group ends up empty.
            cts?.Cancel();
            buttons.ForEach(button => { UnityEngine.Object.Destroy(button.gameObject); });
            buttons.Clear();
            if (filterState is RouteFilterData data)
            {
                AddButtons(data.Authors);
            }
        }

        private void AddButtons(List<string> firebaseUIds)
        {
            cts = new CancellationTokenSource();

            foreach (var firebaseUid in firebaseUIds)
            {
                var user = userProfileManager.GetByUid(firebaseUid);

                if (user == null)
                {
                    // Fire-and-forget; a button added here is appended when its lookup finishes,
                    // so button order can differ from the uid order.
                    CreateAuthorButtonAsync(firebaseUid, cts.Token)
                        .AsyncCall();
                }
                else
                {
                    CreateAuthorButton(user);
                }
            }
        }

        private void CreateAuthorButton(IPublicUserProfile userData)
        {
            var button = AddButton<AuthorFilterButtonExtraCrossView>("author_" + userData.Username);
            button.Set(userData);

            buttons.Add(button);
        }

        private async Task CreateAuthorButtonAsync(string firebaseUid, CancellationToken ct)
        {
            var user = await userProfileManager.GetByUidAsync(firebaseUid);

            // A missing profile, a missing parent or a cancelled rebuild all drop the button
            // silently.
            if (user == null || ButtonParent == null || ct.IsCancellationRequested)
            {
                return;
            }

            CreateAuthorButton(user);
            // In BaseFilterBarView this callback is UpdateState, which calls UpdateButtons on
            // every group and so rebuilds this group from the filter state.
            ButtonsRefreshed?.Invoke();
        }

        /// <summary>
        /// Builds a new filtered list on every read.
        /// </summary>
        public override IReadOnlyList<SearchFilterButtonView> Buttons => buttons.Where(x => x.Active).ToList();
    }
}
