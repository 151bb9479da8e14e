/*
 * Shows an activity's upload status and one action button whose label and click target change with
 * that status. Set stores the two callbacks and starts in the Uploading state. Update maps each
 * state to a style class and label text, and binds the button to the right callback. The button is
 * hidden while Uploading or Uploaded. On Error it retries through the re-upload callback, and on
 * Pending or Success it runs the show-more callback with its icon visible.
 */
using System;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Translation;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.ActivitySummary
{
  public class UploadInfo : UitkTemplateScript
  {
    private readonly Button        actionButton;
    private readonly Label         actionButtonLabel;
    private readonly VisualElement actionButtonIcon;
    private readonly Label         stateLabel;
    private readonly VisualElement stateVE;

    private ActivityUploadState uploadState;

    private Action showMoreAction;
    private Action reUploadAction;
    
    /// <summary>
    /// Uploaded counts as still processing, so it looks the same as Uploading and keeps the button
    /// hidden.
    /// </summary>
    private bool  IsProcessing => uploadState is ActivityUploadState.Uploading or ActivityUploadState.Uploaded;
    
    public UploadInfo(VisualElement root) : base(root)
    {
      stateVE           = root.AssertQ("State");
      stateLabel        = stateVE.AssertQ<Label>("Label");
      actionButton      = root.AssertQ<Button>("ActionButton");
      actionButtonLabel = actionButton.AssertQ<Label>("Label");
      actionButtonIcon  = actionButton.AssertQ("Icon");
    }

    /// <summary>
    /// Call this before any Error, Pending or Success update, because those cases bind the
    /// callbacks stored here.
    /// </summary>
    public void Set(Action newShowMoreAction, Action newReUploadAction)
    {
      showMoreAction = newShowMoreAction;
      reUploadAction = newReUploadAction;
      
      Update(ActivityUploadState.Uploading);
    }

    public void Update(ActivityUploadState newState)
    {
      uploadState = newState;
      // Removes the previous state's class so that only one state class (loading, error, pending
      // or success) is ever applied.
      stateVE.ClearClassList();
      actionButton.SetDisplay(!IsProcessing);
      actionButtonIcon.SetDisplay(uploadState is ActivityUploadState.Success or ActivityUploadState.Pending);

      // A state value not listed below leaves the element with no class and keeps the previous
      // label and button text.
      switch (uploadState)
      {
        case ActivityUploadState.Uploading:
        case ActivityUploadState.Uploaded:
          stateVE.EnableInClassList("loading", true);
          stateLabel.text = I18n.Get("ActivitySummaryUploadInProgressLabel");
          break;

        case ActivityUploadState.Error:
          stateVE.EnableInClassList("error", true);
          stateLabel.text           = I18n.Get("ActivitySummaryUploadErrorLabel");
          actionButtonLabel.text    = I18n.Get("ActivitySummaryUploadTryAgainButton").ToUpper();
          // On Error the button triggers the re-upload callback, and its icon stays hidden.
          actionButton.Clicked(reUploadAction, "upload-info/reupload");
          break;

        case ActivityUploadState.Pending:
          stateVE.EnableInClassList("pending", true);
          stateLabel.text           = I18n.Get("ActivitySummaryUploadPendingLabel");
          actionButtonLabel.text    = I18n.Get("ActivitySummaryUploadRidersPortalButton").ToUpper();
          actionButton.Clicked(showMoreAction, "upload-info/show-more");
          break;

        case ActivityUploadState.Success:
          stateVE.EnableInClassList("success", true);
          stateLabel.text           = I18n.Get("ActivitySummaryUploadSuccessLabel");
          actionButtonLabel.text    = I18n.Get("ActivitySummaryUploadRidersPortalButton").ToUpper();
          actionButton.Clicked(showMoreAction, "upload-info/show-more");
          break;
      }
    }
  }
}
