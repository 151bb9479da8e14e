/*
 * Profile section that shows up to 14 route-segment trophies in one horizontal strip, or a
 * placeholder image with a header and description when there are none. LoadTrophies fetches
 * trophies on a background thread and returns to the main thread. DisplayResults then rebuilds the
 * trophy images and switches between the trophy and empty states, recording which one in the empty
 * flag. SetPreferredHeight and LayoutChildren read that flag to size and place either layout.
 * NeedsLayoutChange asks the owner to lay out again, and NeedsNavigationUpdate is raised when the
 * show-more button's visibility flips.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Route;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.RouteSegments;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.UserProfile
{
  public class TrophiesView : UIView
  {
    /// <summary>
    /// Passed as the limit to the trophy request.
    /// </summary>
    private const int TrophiesDisplayLimit = 14;
    private const int HorizontalInset = 32;
    private const int VerticalInset = 24;
    private const int TrophyHorizontalInset = 64;
    private const int TrophyTopInset = 56;
    private const int TrophySpacing = 40;
    private const int TrophySize = 144;
    private const int VoidTrophySize = 120;
    private const int VoidTextSpacing = 4;
    /// <summary>
    /// Matches TrophyTopInset + TrophySize + VerticalInset (56 + 144 + 24).
    /// </summary>
    private const int TrophiesExtraHeight = 224;

    private UILabel titleLabel;

    /// <summary>
    /// Box for trophies. It's used to hide trophies when there's not for all.
    /// </summary>
    private UIRect trophiesBox;

    private UILabel voidHeaderLabel;
    private UILabel voidDescriptionLabel;

    private UIRawImage voidTrophy;

    private readonly List<UIRawImage> trophies = new List<UIRawImage>();

    private IRouteManager routeManager;

    /// <summary>
    /// Starts true, so sizing and layout use the empty arrangement until results with at least one
    /// non-empty list arrive.
    /// </summary>
    private bool empty = true;

    public SimpleButton ShowMoreButton { get; private set; }

    public Action NeedsLayoutChange { get; set; }
    public Action NeedsNavigationUpdate { get; set; }

    protected override void Awake()
    {
      base.Awake();
      routeManager = IoC.Get<IRouteManager>();
    }

    protected override void Initialize()
    {
      base.Initialize();

      BackgroundColor = Colors.Design3.Background.Canvas;

      titleLabel = LabelFactory.Design3.Create(transform, "titleLabel", LabelStyles.Uppercase24, Colors.Design3.Text.Default, I18n.Other.Get("profileTrophiesTitle"));

      ShowMoreButton = ButtonFactory.Design3.Create(transform, "ShowMoreButton", ButtonStyles.Secondary.Medium, I18n.Other.Get("profileBoxShowMoreButton"));

      voidHeaderLabel = LabelFactory.Design3.Create(transform, "titleLabel", LabelStyles.Text24ExtraBold, Colors.Design3.Text.Muted, I18n.Other.Get("profileTrophiesVoidHeader"));
      voidDescriptionLabel = LabelFactory.Design3.Create(transform, "titleLabel", LabelStyles.Text24Bold, Colors.Design3.Text.Subtle, I18n.Other.Get("profileTrophiesVoidDescription"));

      voidTrophy = Create<UIRawImage>(transform, "trophy");
      voidTrophy.Size = new Vector2(VoidTrophySize, VoidTrophySize);
      voidTrophy.Texture = RouteSegmentResources.GetVoidTrophyImage();

      trophiesBox = Create<UIRect>(transform, "trophiesBox");
      trophiesBox.Height = TrophySize;
    }

    /// <summary>
    /// Empty state: four 24 insets plus the title plus the taller of the 120 placeholder image and
    /// the text block. For example, title 30 with labels 30 and 26 gives 96 + 30 + max(120, 60) =
    /// 246.
    /// </summary>
    public void SetPreferredHeight()
    {
      ShowMoreButton.SetPreferredSize();

      if (empty)
      {
        var labelMaxWidth = Width - 3 * HorizontalInset - VoidTrophySize;

        titleLabel.TrimSize();

        voidHeaderLabel.TrimSize(labelMaxWidth);
        voidDescriptionLabel.TrimSize(labelMaxWidth);

        Height = 4 * VerticalInset + titleLabel.Height + Mathf.Max(VoidTrophySize, voidHeaderLabel.Height + voidDescriptionLabel.Height + VoidTextSpacing);
      }
      else
      {
        // The trophy-state height ignores the title, since the title is centred on the button row.
        Height = ShowMoreButton.Height + 2 * VerticalInset + TrophiesExtraHeight;
      }

      NeedsLayoutChildren = true;
      LayoutChildrenIfNeeded();
    }

    public async Task LoadTrophies()
    {
      try
      {
        // Captured on the main thread and used both for the request and for the check after
        // returning.
        var ct = destroyCancellationToken;
        // Fetch data on background thread
        await Awaitable.BackgroundThreadAsync();
        var results = await routeManager.GetRouteSegmentTrophiesAsync(limit: TrophiesDisplayLimit, ct: ct);
        // Return to main thread
        await Awaitable.MainThreadAsync();

        // Stops before touching UI objects if the view was destroyed meanwhile. The resulting
        // cancellation is swallowed below.
        ct.ThrowIfCancellationRequested();

        DisplayResults(results);
      }
      catch (OperationCanceledException)
      {
      }
      catch (Exception e)
      {
        log.Error(e);
      }
    }

    private void DisplayResults(List<Backend.Route.RouteSegments.Model.RouteSegmentTrophy> trophyData)
    {
      // Old images are destroyed on every load, so repeated loads do not stack images.
      foreach (var trophyImage in trophies)
        Destroy(trophyImage.gameObject);

      trophies.Clear();

      // Keeps the button's Active state from before the switch so a change can be detected below.
      var showMoreWasHidden = ShowMoreButton.Active;

      empty = trophyData == null || trophyData.Count == 0;

      if (empty)
      {
        DisplayEmpty();
      }
      else
      {
        DisplayTrophies(trophyData);
      }

      NeedsLayoutChildren = true;
      NeedsLayoutChange?.Invoke();
      if (showMoreWasHidden != ShowMoreButton.Active)
      {
        NeedsNavigationUpdate?.Invoke();
      }
    }

    private void DisplayEmpty()
    {
      voidDescriptionLabel.Active = true;
      voidHeaderLabel.Active = true;
      voidTrophy.Active = true;
      ShowMoreButton.Active = false;
    }

    private void DisplayTrophies(List<Backend.Route.RouteSegments.Model.RouteSegmentTrophy> trophyData)
    {
      voidDescriptionLabel.Active = false;
      voidHeaderLabel.Active = false;
      voidTrophy.Active = false;
      ShowMoreButton.Active = true;

      // Get images
      var textures = trophyData.Where(x => x != null).Select(RouteSegmentResources.GetTrophyImage).ToList();

      // Images go left to right starting at 64, one every 184 (144 + 40): 64, 248, 432 and so on.
      var leftInset = TrophyHorizontalInset;
      foreach (var texture in textures)
      {
        var trophyImage = Create<UIRawImage>(trophiesBox.transform, "trophy");
        trophyImage.Size = new Vector2(TrophySize, TrophySize);
        trophyImage.Texture = texture;
        trophyImage.Left = leftInset;
        trophyImage.Top = 0;

        leftInset += TrophySize + TrophySpacing;

        trophies.Add(trophyImage);
      }
    }

    protected override void LayoutChildren()
    {
      base.LayoutChildren();

      if (empty)
      {
        titleLabel.Left = HorizontalInset;
        titleLabel.Top = VerticalInset;

        // Remaining part not used by title and showMore button
        var remainingHeight = ((2 * VerticalInset) + titleLabel.Height);
        // The placeholder is centred in the space below the title and its two insets. For example,
        // Height 246 and title 30 give remainingHeight 78 and centre 78 + 168/2 = 162.
        var bottomPlaceable = Height - remainingHeight;
        var centerY = remainingHeight + (bottomPlaceable / 2);

        voidTrophy.Left = HorizontalInset;
        voidTrophy.CenterY = centerY;

        // The header and description together are centred on the same line as the placeholder
        // image.
        var labelsHeight = voidHeaderLabel.Height + VoidTextSpacing + voidDescriptionLabel.Height;
        var verticalOffset = centerY - (labelsHeight / 2);
        var horizontalOffset = HorizontalInset + VoidTrophySize + HorizontalInset;
        
        voidHeaderLabel.Top = verticalOffset;
        voidDescriptionLabel.Top = voidHeaderLabel.Bottom + VoidTextSpacing;
        
        voidHeaderLabel.Left = horizontalOffset;
        voidDescriptionLabel.Left = horizontalOffset;
      }
      else
      {
        ShowMoreButton.Right = Width - HorizontalInset;
        ShowMoreButton.Top = VerticalInset;

        titleLabel.TrimSize();
        titleLabel.Left = HorizontalInset;
        titleLabel.CenterY = ShowMoreButton.CenterY;

        trophiesBox.Width = Width;
        trophiesBox.Left = 0;
        trophiesBox.Top = ShowMoreButton.Bottom + TrophyTopInset;

        // Images that would reach past the box's right edge are hidden rather than clipped. With
        // Width 1000, images ending at 208, 392, 576, 760 and 944 show, and the sixth (ending at
        // 1128) is hidden.
        foreach (var trophyImage in trophies)
        {
          trophyImage.Active = trophyImage.Right <= trophiesBox.Width;
        }
      }
    }
  }
}
