/*
 * Shows an event leaderboard from a view model. Set shows the loading spinner while a
 * caller-supplied function marks which entries are friends, then rebuilds the results list from
 * clones of the entry template. It shows the first five results and stops at the current user's
 * row; if the user ranks lower, a separator line and the user's own row follow. NestedNavigation
 * must run after Set, because it finds the rows by USS class and chains them vertically, with the
 * full-leaderboard button below them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Sydenor.Backend.Activity.Summary.Model;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Analytics;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.UIElements;

// ReSharper disable CheckNamespace
namespace Sydenor.UI.UIToolkit.ActivitySummary.EventLeaderboard
{
  public class Leaderboard : UitkTemplateScript
  {
    /// <summary>
    /// CreateResultRow tags each row with this class and NestedNavigation finds the rows by it, so
    /// both must use the same value.
    /// </summary>
    private const String ResultItemUssClassName = "result-item"; 
    private const Single ItemTopMargin = 2f;
    /// <summary>
    /// Number of top rows shown before the list jumps to the current user's row.
    /// </summary>
    private const int PodiumRidersCount = 5;
        
    private readonly VisualTreeAsset entryItem;
    private readonly VisualElement resultsList;
    private readonly Button fullLeaderboardButton;
    private readonly LoadingSpinner loadingSpinner;
    /// <summary>
    /// Detached from the list in the constructor and added back only when the current user's row is
    /// appended below the podium.
    /// </summary>
    private readonly VisualElement emptyLine;

    public Leaderboard(VisualElement root, VisualTreeAsset entryItem) : base(root)
    {
      this.entryItem = entryItem;

      resultsList = root.Q("ResultsList");
      fullLeaderboardButton = Root.AssertQ<Button>("FullLeaderboardButton");
      loadingSpinner = Root.AssertQ<LoadingSpinner>("Loading");
      emptyLine = resultsList.AssertQ("EmptyLine");
      // The reference is kept so Set can add the same element back; until then the separator stays
      // hidden.
      resultsList.Remove(emptyLine);
    }

    public async Task Set(ActivitySummaryEventLeaderboardViewModel leaderboard, Func<IEnumerable<ActivitySummaryEventLeaderboardEntryViewModel>, Task> setEntriesAsFriendsFunc, Action showFullLeaderboardAction, Func<String, Task> addFriendAction)
    {
      loadingSpinner.style.height = 368;
      loadingSpinner.SetDisplay(true);
      resultsList.SetDisplay(false);
      
      try
      {
        // A failure here is only logged, and the rows are still built from the entries as they
        // stand.
        await setEntriesAsFriendsFunc(leaderboard.RidersResults);
      }
      catch (Exception ex)
      {
        Log.Warn(ex, "Failed to identify friends in event results");
      }

      // A null panel means the root is no longer attached to a panel after the await, so the
      // method returns without touching the elements and leaves the spinner shown.
      if (Root.panel == null)
      {
        return;
      }
      
      loadingSpinner.SetDisplay(false);
      resultsList.SetDisplay(true);
      
      // Clearing also removes a separator added by an earlier call, so repeated Set calls replace
      // the rows instead of stacking them.
      resultsList.Clear();

      // Example: a user at index 2 gives rows 0 to 2 and stops; a user at index 7 gives rows 0 to
      // 4, then the separator and the user's row at i = 5; with no current user, only five rows
      // are shown.
      for (int i = 0; i < leaderboard.RidersResults.Count; i++)
      {
        if (i >= PodiumRidersCount)
        {
          // Below the podium only the current user's own row follows, if they are in the results.
          var currentUser = leaderboard.RidersResults.FirstOrDefault(r => r.IsCurrentUser);
          if (currentUser != null)
          {
            resultsList.Add(emptyLine);
            // This row gets addFriendAction directly, without the analytics wrapper used for
            // podium rows.
            resultsList.Add(CreateResultRow(currentUser, addFriendAction).Root);
          }
          break;
        }
        
        var rider = leaderboard.RidersResults[i];
        // The wrapper fires an add-friend event, prefixed with the parent screen's analytic name,
        // before it delegates to addFriendAction.
        resultsList.Add(CreateResultRow(rider, (id) =>
        {
          AnalyticsExtensions.Fire(ParentScreen?.AnalyticName + "/leaderboard/add-friend", "leaderboard/add-friend");
          return addFriendAction(id);
        }).Root);
        
        // Stopping here keeps a current user who is already on the podium from also appearing
        // below the separator.
        if (rider.IsCurrentUser)
        {
          break;
        }
      }

      fullLeaderboardButton.Clicked(showFullLeaderboardAction, "leaderboard/show-more");
    }

    /// <summary>
    /// Each direction gets the in-list neighbour prepended to the instruction passed in, so an edge
    /// row with no neighbour falls back to that outer instruction.
    /// </summary>
    public void NestedNavigation(UitkNavigation navigation, UitkNavigation.NavInstruction up = default, UitkNavigation.NavInstruction down = default, UitkNavigation.NavInstruction left = default, UitkNavigation.NavInstruction right = default)
    {
      // The focus target is each row's Background child, not the row itself.
      var items = Root.Query(null, ResultItemUssClassName).ToList().Select(x => x.AssertQ("Background")).ToList();

      for (int i = 0; i < items.Count; i++)
      {
        var item = items[i];
        var prev = i == 0 ? null : items[i - 1];
        var next = i == items.Count - 1 ? null : items[i + 1];

        var addFriendButton = item.AssertQ<Button>("AddFriendButton");
        // A hidden add-friend button becomes null, so no navigation is wired to it and the row's
        // left and right use only the outer instructions.
        if (!addFriendButton.GetDisplay())
        {
          addFriendButton = null;
        }

        item.Navigation(navigation)
            .Left(left.Prepend(addFriendButton))
            .Right(right.Prepend(addFriendButton))
            .Up(up.Prepend(prev))
            .Down(down.Prepend(next, fullLeaderboardButton));

        if (addFriendButton != null)
        {
          // Left and right both return to the row, so horizontal moves go back and forth between
          // the row and its button.
          addFriendButton.Navigation(navigation)
                         .Left(item)
                         .Right(item)
                         .Up(up.Prepend(prev))
                         .Down(down.Prepend(next, fullLeaderboardButton));
        }
      }

      fullLeaderboardButton.Navigation(navigation)
          .Left(left)
          .Right(right)
          .Up(up.Prepend(items.LastOrDefault()))
          .Down(down);
    }

    /// <summary>
    /// Each call clones a new tree; flexShrink 0 keeps the flex layout from squeezing the row, and
    /// ItemTopMargin spaces it from the row above.
    /// </summary>
    private LeaderboardEntry CreateResultRow(ActivitySummaryEventLeaderboardEntryViewModel entry, Func<String, Task> addFriendAction)
    {
      var entryItem = (VisualElement)this.entryItem.CloneTree();
      entryItem.AddToClassList(ResultItemUssClassName);
      entryItem.style.flexShrink = 0f;
      entryItem.style.marginTop = ItemTopMargin;

      return new LeaderboardEntry(entryItem, entry, addFriendAction);
    }
  }
}
