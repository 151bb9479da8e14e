/*
 * Career level image that stays inactive and background-tinted until its texture loads, then turns
 * active and white.
 */
using Sydenor.Backend.Career;
using Sydenor.UI.Common;

using UnityEngine;

namespace Sydenor.UI.UserProfile.Career
{
  public class CurrentCareerLevelImage : UICachedImageView
  {
    protected override void Initialize()
    {
      base.Initialize();

      Loaded = UpdateCareerLevelImageColor;
      UpdateCareerLevelImageColor();
    }
    
    public void SetLevel(string url)
    {
      // A blank or whitespace URL keeps the image that was set before.
      if (!string.IsNullOrWhiteSpace(url)) {
        Url = url;
      }
      UpdateCareerLevelImageColor();

      NeedsLayoutChildren = true;
    }

    private void UpdateCareerLevelImageColor()
    {
      if (IsLoaded)
      {
        Active = true;
        Color = Color.white;
      }
      else
      {
        Sprite = null;
        Active = false;
        Color = BackgroundColor;
      }
    }
  }
}
