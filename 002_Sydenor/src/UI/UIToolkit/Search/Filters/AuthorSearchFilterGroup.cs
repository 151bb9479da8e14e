/*
 * Keeps the author filter chips in step with the route filter state. There are two fixed chips,
 * friends and me, whose visibility follows CreatedByFriends and CreatedByMe, plus one chip per
 * author uid. Every update rebuilds the button lists from scratch and marks every chip selected.
 */
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Route.Search.Model;
using Sydenor.Backend.Search;
using Sydenor.Backend.Translation;
using Sydenor.Backend.User;

namespace Sydenor.UI.UIToolkit.Search.Filters
{
    public class AuthorSearchFilterGroup : SearchFilterGroup
    {
        private readonly SearchFilterButton buttonFriends;
        private readonly SearchFilterButton buttonMe;
        private readonly IUserProfileManager userProfileManager;
        /// <summary>
        /// This is a separate list from PossibleButtons, so clearing PossibleButtons during an
        /// update leaves the fixed pair intact.
        /// </summary>
        private List<SearchFilterButton> fixedButtons;

        public AuthorSearchFilterGroup()
        {
            userProfileManager = IoC.Get<IUserProfileManager>();
            Slug = "authors";
            buttonFriends = AddButton("friends-author", I18n.Get("SearchFilterAuthorFriends"), "friends-author", "Images/Design3/MainScreen/Search/icon-user-star", false);
            buttonFriends.Selected = true;
            buttonMe = AddButton("me-author", I18n.Get("SearchFilterAuthorMe"), "me-author", "Images/Design3/MainScreen/Search/icon-user", false);
            buttonMe.Selected = true;
            fixedButtons = new List<SearchFilterButton> { buttonFriends, buttonMe };
        }

        public override void UpdateButtons(ISearchFilterData filterState, bool showOnlyCheckedTags)
        {
            // Any other filter data type, null included, is rejected, because this group only
            // reads route filters.
            if (filterState is not RouteFilterData data)
            {
                throw new System.ArgumentException("Route specific filter group must be set by RouteFilterData");
            }
            UpdateButtons(data);
        }

        public void UpdateButtons(RouteFilterData filterState)
        {
            buttonFriends.SetDisplay(filterState.CreatedByFriends);
            buttonMe.SetDisplay(filterState.CreatedByMe);
            // The fixed chips stay in Buttons even when SetDisplay hides them; only their
            // visibility changes. PossibleButtons can still be null on the first update, hence the
            // null-conditional call.
            Buttons.Clear();
            PossibleButtons?.Clear();
            Buttons.Add(buttonFriends);
            Buttons.Add(buttonMe);
            filterState.Authors.ForEach(x =>
            {
                // Each uid becomes a new AuthorFilterButton, which may resolve its username
                // asynchronously after this method returns.
                AddButton(new AuthorFilterButton(x, userProfileManager), false);
            });
            Buttons.ForEach(x => x.Selected = true);
            // The fixed chips come first, then the current contents of Buttons, copied into a
            // fresh list.
            PossibleButtons = fixedButtons.Concat(Buttons).ToList();
        }
    }
}
