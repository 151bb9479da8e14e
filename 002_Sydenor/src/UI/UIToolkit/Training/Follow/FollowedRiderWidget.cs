/*
 * Shows the followed rider's name and flag, and hides the whole widget when no rider is given.
 */
using Sydenor.Backend.Training.Riders;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Customization;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.Follow
{
    public class FollowedRiderWidget : UitkTemplateScript, ITrainingScreenWidget
    {
        private readonly Label _nameLabel;
        private readonly FlagImage _flagImage;

        public FollowedRiderWidget(VisualElement root) : base(root)
        {
            _nameLabel = root.AssertQ<Label>("Name");
            _flagImage = root.AssertQ<FlagImage>("FlagImage");
        }

        public void SetRider(SydenorRider riderToSet)
        {
            if (riderToSet == null)
            {
                SetDisplay(false);
                return;
            }

            // The country code is assigned even when it is empty, but the flag is shown only for a
            // non-empty code.
            _flagImage.CountryCode = riderToSet.CountryCode;
            _flagImage.SetDisplay(!string.IsNullOrEmpty(riderToSet.CountryCode));

            var name = riderToSet.Username;
            // A null or empty username hides the label; the text is still set so the label matches
            // the current rider.
            _nameLabel.SetDisplay(!string.IsNullOrEmpty(name));
            _nameLabel.text = name;

            SetDisplay(true);
        }
    }
}
