/*
 * Loads and acts on data for SelectPartScreenBase. LoadData fills the list with the user's parts
 * in the category, followed by the purchasable ones, records the current part as the initial
 * selection, and shows its details. Initialize must run first to set the category and skip flag. A
 * confirmed purchase marks the part owned, publishes AvatarPartPurchasedMessage and refreshes the
 * details panel.
 */
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Avatar.Model;
using PeldaRia.Utils;

namespace Sydenor.UI.UserProfile.AvatarSetup.Part
{
    public class SelectPartScreenController : BaseAvatarPartSetupScreenController<AvatarPartItem>
    {
        private SelectPartScreenBase screen;
        public bool SkipLoadingItems { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            // Taken from the same GameObject. The screen adds this component to itself in
            // CreateController.
            screen = GetComponent<SelectPartScreenBase>();
        }

        public void Initialize(string category, bool shouldSkipLoadingItems = false)
        {
            this.category = category;
            SkipLoadingItems = shouldSkipLoadingItems;
        }

        protected override async Task<bool> LoadData()
        {
            if (SkipLoadingItems)
            {
                // Reports success without loading, leaving Data untouched.
                return true;
            }

            Data = await userAvatarManager.GetUserCategoryPartsAsync(category);
            var purchasable = await userAvatarManager.GetUserCategoryPurchasableParts(category);
            // Purchasable parts are appended after the user's own parts, so owned entries come
            // first in the list.
            Data.AddRange(purchasable);

            UserAvatarPartItem part = await userAvatarManager.GetCurrentSetupPartAsync(category);
            currentSelectedItemId = part.Id;
            // Keeps a copy of the current part's Id, Category and Color as the starting setup.
            initialPart = new UserAvatarPartItem
            {
                Id = currentSelectedItemId,
                Category = part.Category,
                Color = part.Color,
            };
            // FirstOrDefault gives null when the current id is not in the list, and the screen
            // then hides the details panel.
            screen.SetModelPropertiesDetail(Data.FirstOrDefault(p => p.Id == currentSelectedItemId));

            // An empty result reports failure.
            return !Data.IsNullOrEmpty();
        }

        public override async Task<bool> ConfirmPurchasePart(AvatarPartItem part)
        {
            bool success = await base.ConfirmPurchasePart(part);
            // Returns the base result unchanged when the controller was destroyed during the await
            // or the purchase did not succeed.
            if (IsDestroyed || !success)
            {
                return success;
            }

            // Here success is always true, so the part is marked owned before the message is
            // published and the details are refreshed.
            part.Owned = success;
            messenger.PublishOnUIThread(new AvatarPartPurchasedMessage());
            screen.SetModelPropertiesDetail(part);
            return true;
        }

        public override void SetPartToModel(AvatarPartItem part)
        {
            base.SetPartToModel(part);
            // When a colour is selected, it is converted and applied again after the part change,
            // so the new part uses that colour.
            if(!string.IsNullOrEmpty(currentSelectedItemColor))
            {
                SetColorToModel(currentSelectedItemColor.ToUnityColor());
            }
        }

        public UserAvatarSetup GetCurrentUserAvatarSetup()
        {
            return userAvatarManager.GetCurrentUserAvatarSetup();
        }

        public Task<AvatarGenderItem> GetCurrentUserAvatarGender()
        {
            return userAvatarManager.GetUserAvatarGenderAsync();
        }

        public Task<AvatarPartItem> GetAvatarPartItemById(string itemId)
        {
            return userAvatarManager.GetAvatarPartItemById(itemId);
        }
    }
}
