/*
 * Shows the user's current bike frame image and the names of the frame and the wheels, and
 * clicking opens the garage to edit the current avatar. The constructor starts an async load. Each
 * avatar setup change message cancels the running load and starts a new one with a fresh token. A
 * load finds the setup's frame and wheels parts and matches them by id against the user's parts in
 * those categories. It writes the results only if the root is still on a panel and its token
 * wasn't cancelled.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Route.Content;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UserProfile.AvatarSetup;
using PeldaRia.Utils.Threading;

using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements.Dashboard.Status
{
  public class StatusBarEquipment : StatusBarItem,
    IHandle<UserAvatarSetupChangedMessage>
  {
    private readonly IAvatarInfoManager avatarInfoManager;
    private readonly IUserAvatarManager userAvatarManager;
    private readonly RemoteImage bikeImage;
    private readonly RemoteImage bikeImageCompact;
    private readonly Label bike;
    private readonly Label wheels;

    /// <summary>
    /// Replaced on each setup change so that only the newest load may write to the elements.
    /// </summary>
    private CancellationTokenSource cts = new();

    public StatusBarEquipment(VisualElement root)
      : base(root)
    {
      avatarInfoManager = IoC.Get<IAvatarInfoManager>();
      userAvatarManager = IoC.Get<IUserAvatarManager>();

      bikeImage = root.AssertQ("Full").AssertQ<RemoteImage>("Image");
      bikeImageCompact = root.AssertQ("Compact").AssertQ<RemoteImage>("Image");
      bike = root.AssertQ<Label>("BikeLabel");
      wheels = root.AssertQ<Label>("WheelsLabel");

      var background = root.AssertQ("Background");
      background.Clicked(() => { Screens.NavigateTo(new GarageScreenAddress(isEditingCurrentAvatar: true)); });
      NavigableElements = new() { background };

      LoadAvatarSetupAsync(cts.Token).AsyncCall();
    }

    private async Task LoadAvatarSetupAsync(CancellationToken ct)
    {
      var setup = await avatarInfoManager.GetCurrentUserAvatarSetupAsync(ct);
      // If the setup has no frame part, the id compared below is null. If the part list is null,
      // the item is null. Either way the URL and names written later can be null.
      var frame = setup.Parts.FirstOrDefault(x => x.Category == "frame");
      // The part lists are fetched without the token, so cancellation is checked only once at the
      // end.
      var frameParts = await userAvatarManager.GetUserCategoryPartsAsync("frame");
      var frameItem = frameParts?.FirstOrDefault(x => x.Id == frame?.Id);

      var wheel = setup.Parts.FirstOrDefault(x => x.Category == "wheels");
      var wheelsParts = await userAvatarManager.GetUserCategoryPartsAsync("wheels");
      var wheelItem = wheelsParts?.FirstOrDefault(x => x.Id == wheel?.Id);

      string imageUrl = frameItem?.PreviewImageUrl;
      string frameName = frameItem?.Title;
      string wheelsName = wheelItem?.Title;
      // A detached root means the elements are no longer shown. A cancelled token means a newer
      // load has replaced this one, and its older result must not overwrite the newer one.
      if (Root.panel != null && !ct.IsCancellationRequested)
      {
        SetEquipment(imageUrl, frameName, wheelsName);
      }
    }

    private void SetEquipment(string imageUrl, string frameName, string wheelsName)
    {
      // The full and the compact image always get the same URL.
      bikeImage.Url = imageUrl;
      bikeImageCompact.Url = imageUrl;
      bike.text = frameName;
      wheels.text = wheelsName;
    }

    void IHandle<UserAvatarSetupChangedMessage>.Handle(UserAvatarSetupChangedMessage message)
    {
      // Cancelling first makes an in-flight load skip its write.
      cts?.Cancel();
      cts = new();
      LoadAvatarSetupAsync(cts.Token).AsyncCall();
    }
  }
}
