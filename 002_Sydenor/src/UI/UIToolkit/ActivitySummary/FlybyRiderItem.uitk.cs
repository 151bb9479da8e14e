/*
 * Binds one flyby rider's view model into a cloned row template and runs the add-friend button
 * through a small set of visual states. The constructor looks up every named child and hides the
 * requested marker and the spinner. It then applies the friend state, wires the click, and fills
 * in the avatar, level badge, name, flag, gender, team and flyby time. A click runs the supplied
 * async action with the rider's Firebase uid and shows a spinner in place of the button while it
 * runs. Afterwards it shows the requested marker on success, or brings the button back if the
 * action throws.
 */
using System;
using System.Threading.Tasks;
using Sydenor.Backend.Activity.Summary.Model;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Threading;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.ActivitySummary
{
    public class FlybyRiderItem : UitkTemplateScript
    {
        /// <summary>
        /// Style class turned on for the row's Background element only when the rider is already a
        /// friend.
        /// </summary>
        private const string FriendBackgroundColorClass = "background-jonquil-yellow-subtle";
        
        private readonly Button addFriendButton;
        private readonly VisualElement requestedVE;
        private readonly LoadingSpinner loadingSpinner;
        private readonly VisualElement friendIndicator;

        public FlybyRiderItem(VisualElement root, ActivitySummaryFlyByRiderViewModel riderInfo, Func<string, Task> addFriendAction) : base(root)
        {
            var avatar = root.AssertQ<RemoteImage>("ProfileImage");
            var flag = root.AssertQ("Flag");
            var level = root.AssertQ<RemoteImage>("LevelImage");
            var name = root.AssertQ<Label>("NameLabel");
            friendIndicator = root.AssertQ("FriendIndicator");
            var gender = root.AssertQ<Label>("GenderLabel");
            var team = root.AssertQ<Label>("TeamLabel");
            var time = root.AssertQ<Label>("TimeLabel");
            addFriendButton = root.AssertQ<Button>("AddFriendButton");
            requestedVE = root.AssertQ("Requested");
            // The requested marker and the spinner start hidden; AddFriendButtonClicked later
            // displays one of them.
            requestedVE.SetDisplay(false);
            loadingSpinner = root.AssertQ<LoadingSpinner>("Loading");
            loadingSpinner.SetDisplay(false);
 
            // SetState runs before the click handler is attached and decides whether the button is
            // usable at all.
            SetState(riderInfo.IsFriend);
            // The handler does not await the task; it passes the returned task to AsyncCall.
            addFriendButton.clicked += () => AddFriendButtonClicked(addFriendAction, riderInfo.FirebaseUid).AsyncCall();
 
            avatar.Url = riderInfo.AvatarUrl;
            level.Url = riderInfo.CareerLevelBadgeUrl;
            name.text = riderInfo.Username;
            // A new Image child is added to the Flag container, with its sprite built from the
            // rider's country code.
            var flagImage = new Image() {sprite = CountryFlagImage.CreateSprite(riderInfo.CountryCode)};
            flag.Add(flagImage);
            // Any gender value other than Male selects the female translation key.
            gender.text = I18n.Get(riderInfo.Gender == Backend.User.UserGender.Male ? "GenderMale" : "GenderFemale");
            team.text = riderInfo.Team;
            time.text = TimeFormatter.Format(riderInfo.FlyByTimeInSeconds, TimeFormat.Style1);
        }

        private async Task AddFriendButtonClicked(Func<string, Task> addFriendAction, string firebaseUid)
        {
            // With a null action the row stays as it is, with no spinner and no state change.
            if (addFriendAction == null) return;
            
            // The button's laid-out width is copied before the button is hidden, so the spinner
            // and the requested marker take the same horizontal space.
            requestedVE.style.width = addFriendButton.resolvedStyle.width;
            loadingSpinner.style.width = addFriendButton.resolvedStyle.width;
            addFriendButton.SetDisplay(false);
            loadingSpinner.SetDisplay();
            try
            {
                await addFriendAction(firebaseUid);
            }
            catch (Exception)
            {
                // On any exception the spinner goes away and the button returns so the request can
                // be tried again; the exception is swallowed here.
                loadingSpinner.SetDisplay(false);
                addFriendButton.SetDisplay();
                return;
            }
            // On success the button stays hidden and the requested marker takes the spinner's
            // place.
            loadingSpinner.SetDisplay(false);
            requestedVE.SetDisplay();
        }

        private void SetState(bool isFriend)
        {
            if (isFriend)
            {
                addFriendButton.SetDisplay();
                // For friends the button stays in layout but is made invisible, so it still
                // reserves its width and the row's columns line up with non-friend rows.
                addFriendButton.visible = false;
                friendIndicator.SetDisplay();
                // Background is looked up through Root at this point rather than kept in a field.
                Root.AssertQ("Background").EnableInClassList(FriendBackgroundColorClass, true);
                return;
            }
            
            addFriendButton.SetDisplay();
            friendIndicator.SetDisplay(false);
        }
    }
}
