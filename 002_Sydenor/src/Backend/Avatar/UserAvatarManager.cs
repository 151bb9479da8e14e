/*
 * Answers the UI's questions about the current user's avatar and saves changes to it. The setup is
 * fetched through IAvatarInfoManager and mirrored in currentSetup, which serves the synchronous
 * reads. DataInit fills it after sign-in. Owned parts are requested from the server per category
 * on every call, while part details come from the catalog. Saves go through UserAvatarSetupBuilder
 * and publish Started, then Done or Failed, on the event aggregator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Avatar.Api;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.User;
using Sydenor.UI.UserProfile.AvatarSetup;

namespace Sydenor.Backend.Avatar
{
    /// <summary>
    /// The current user's avatar: owned parts per category, the setup and its changes, built on the
    /// part catalog and the user's avatar data.
    /// </summary>
    public class UserAvatarManager : IUserAvatarManager, IUserDataLoader
    {
        private const string FrameCategory = "frame";
        /// <summary>
        /// Road and gravel frames both count as road bikes.
        /// </summary>
        private static readonly string[] RoadSubcategories = { "road", "gravel" };
        private const string TimeTrialSubcategory = "timetrial";

        private readonly IAvatarInfoManager avatarInfoManager;
        private readonly IAvatarPartsManager avatarPartsManager;
        private readonly IEventAggregator eventAggregator;
        private readonly IAssetInstanceManager assetInstanceManager;
        private readonly IUserSettingsManager userSettingsManager;
        private UserAvatarSetup currentSetup;

        public UserAvatarManager(IAvatarInfoManager avatarInfoManager, IAvatarPartsManager avatarPartsManager,
            IEventAggregator eventAggregator, IAssetInstanceManager assetInstanceManager, IUserSettingsManager userSettingsManager)
        {
            this.avatarInfoManager = avatarInfoManager;
            this.avatarPartsManager = avatarPartsManager;
            this.eventAggregator = eventAggregator;
            this.assetInstanceManager = assetInstanceManager;
            this.userSettingsManager = userSettingsManager;
        }

        // The catalog is awaited, not read with the blocking GetPart, which on the main thread would wait for a load that
        // continues there.
        public async Task<List<AvatarPartItem>> GetUserCategoryPartsAsync(string category)
        {
            var all = await avatarPartsManager.GetAllAvailablePartsAsync();
            // Owned parts missing from the catalog, or all parts when the catalog is null, map to
            // null and are dropped; the owned-list order is kept.
            return (await GetOwnedPartsAsync(category)).Select(p => ToItem(all?.Parts.FirstOrDefault(x => x.Id == p.Id), true)).Where(p => p != null).ToList();
        }

        public async Task<List<AvatarPartItem>> GetUserCategoryPurchasableParts(string category)
        {
            var owned = (await GetOwnedPartsAsync(category)).Select(p => p.Id).ToHashSet();
            var gender = (await GetUserAvatarGenderAsync())?.Code;
            var all = await avatarPartsManager.GetAllAvailablePartsAsync();
            // A part is offered when it is not owned and has the user's gender code or no gender;
            // a null user gender matches every part.
            return all.Parts.Where(p => p.Category == category && !owned.Contains(p.Id) && (gender == null || p.Gender == null || p.Gender == gender))
                .Select(p => ToItem(p, false)).ToList();
        }

        public async Task<List<AvatarGenderItem>> GetAllGendersAsync() =>
            (await avatarPartsManager.GetAllGendersAsync())?.Genders ?? new List<AvatarGenderItem>();

        public async Task<AvatarGenderItem> GetUserAvatarGenderAsync() => await GetGenderFromAvatarSetup(await GetCurrentUserAvatarSetupAsync());

        public async Task<AvatarGenderItem> GetGenderFromAvatarSetup(UserAvatarSetup avatarSetup)
        {
            // The converted gender is matched against each item's Code; no match gives null.
            var code = assetInstanceManager.GetSetupGender(avatarSetup).ConvertGender();
            return (await GetAllGendersAsync()).FirstOrDefault(g => g.Code == code);
        }

        public async Task<UserAvatarPartItem> GetCurrentSetupPartAsync(string category)
        {
            // Awaited only so that the synchronous title lookup below finds the catalog loaded.
            await avatarPartsManager.GetAllAvailablePartsAsync();
            return GetPartFromAvatarSetup(category, await GetCurrentUserAvatarSetupAsync());
        }

        public UserAvatarPartItem GetPartFromAvatarSetup(string category, UserAvatarSetup setup)
        {
            // A null setup or a missing category gives null; only the first part of the category
            // is used.
            var part = setup?.Parts.FirstOrDefault(p => p.Category == category);
            if (part == null)
                return null;
            return new UserAvatarPartItem { Id = part.Id, Category = part.Category, Color = part.Color, Title = avatarPartsManager.GetPart(part.Id)?.Title };
        }

        public async Task<UserAvatarSetup> SaveAndGetCurrentAvatarSetupAsync(Action<UserAvatarSetupBuilder> changeValuesFunc)
        {
            // initial is sent with every message, so listeners receive both the old and the new
            // setup.
            var initial = await GetCurrentUserAvatarSetupAsync();
            var builder = new UserAvatarSetupBuilder(initial);
            changeValuesFunc?.Invoke(builder);
            var changed = builder.Build();
            eventAggregator.PublishOnUIThread(new UserAvatarSetupChangedMessage(changed, initial, UserAvatarSetupChangedMessage.Status.Started));
            UserAvatarSetup saved = null;
            try
            {
                saved = await avatarInfoManager.SetCurrentAvatarSetupAsync(changed);
            }
            finally
            {
                if (saved != null)
                    currentSetup = saved;
                eventAggregator.PublishOnUIThread(new UserAvatarSetupChangedMessage(saved ?? initial, initial,
                    saved != null ? UserAvatarSetupChangedMessage.Status.Done : UserAvatarSetupChangedMessage.Status.Failed));
            }
            return saved;
        }

        public async Task<UserAvatarSetupBuilder> GetAvatarSetupBuilderAsync() => new UserAvatarSetupBuilder(await GetCurrentUserAvatarSetupAsync());

        public UserAvatarSetup GetCurrentUserAvatarSetup() => currentSetup;

        // Loaded once the user is signed in, so the synchronous read above has the setup (a ride's own rider reads it).
        public bool WaitForDataInit => false;

        /// <summary>
        /// The token is not passed on, so cancelling it does not stop this fetch.
        /// </summary>
        public Task DataInit(CancellationToken ct) => GetCurrentUserAvatarSetupAsync();

        /// <summary>
        /// A null fetch keeps the previous currentSetup, so a failed load does not erase a setup
        /// already known.
        /// </summary>
        public async Task<UserAvatarSetup> GetCurrentUserAvatarSetupAsync() =>
            currentSetup = await avatarInfoManager.GetCurrentUserAvatarSetupAsync() ?? currentSetup;

        /// <summary>
        /// Requested fresh on every call; a null response gives an empty list.
        /// </summary>
        public async Task<List<AvatarPresetData>> GetUserAvatarPresets() =>
            (await new GetUserAvatarPresetsApiOperation().SendAsync(IoC.Get<IHttpRequestManager>(), QueueId.ServiceRequests))?.Presets
            ?? new List<AvatarPresetData>();

        public async Task<AvatarPresetData> GetDefaultPresetForGender(string gender) =>
            (await avatarInfoManager.GetAvatarPresetsAsync())?.FirstOrDefault(p => p.Gender == gender);

        public async Task<List<UserAvatarPartItem>> GetCurrentUserAvatarSetupPartsAsync()
        {
            var setup = await GetCurrentUserAvatarSetupAsync();
            await avatarPartsManager.GetAllAvailablePartsAsync();
            return setup?.Parts.Select(p => GetPartFromAvatarSetup(p.Category, setup)).ToList() ?? new List<UserAvatarPartItem>();
        }

        public async Task<List<string>> GetColorableCategoriesInCurrentUserSetup()
        {
            var setup = await GetCurrentUserAvatarSetupAsync();
            if (setup == null)
                return new List<string>();
            var preset = await GetPresetById(setup.PresetId);
            await avatarPartsManager.GetAllAvailablePartsAsync();
            // With a preset, a category is colourable when the preset lists it. Without one, it is
            // colourable when the part's catalog entry offers more than one colour. A part missing
            // from the catalog makes the test null > 1, which is false, so the category is left
            // out.
            return setup.Parts.Select(p => p.Category)
                .Where(c => preset != null ? preset.ColorableCategories.Contains(c) : avatarPartsManager.GetPart(setup.Parts.First(p => p.Category == c).Id)?.AvailableColors?.Colors.Count > 1)
                .ToList();
        }

        public async Task<AvatarPartItem> GetAvatarPartItemById(string itemId)
        {
            var part = await avatarPartsManager.GetPartAsync(itemId);
            if (part == null)
                return null;
            // Ownership is checked against the owned list for the part's own category.
            return ToItem(part, (await GetOwnedPartsAsync(part.Category)).Any(p => p.Id == itemId));
        }

        public async Task<AvatarPresetData> GetPresetById(string presetId) =>
            presetId == null ? null : (await avatarInfoManager.GetAvatarPresetsAsync())?.FirstOrDefault(p => p.Id == presetId);

        public async Task<AvatarPart> GetAvatarPartForGender(string partId, AvatarGenderItem gender)
        {
            var part = await avatarPartsManager.GetPartAsync(partId);
            if (part == null)
                return null;
            // A part fits when either side has no gender or the codes are equal; it is returned
            // without a colour.
            if (gender == null || part.Gender == null || part.Gender == gender.Code)
                return new AvatarPart { Id = part.Id, Category = part.Category };
            // Otherwise the owned entry's compatible parts are tried in order, and the first with
            // the wanted gender wins. If the part is not owned, nothing is tried and the result is
            // null.
            var compatible = (await GetOwnedPartsAsync(part.Category)).FirstOrDefault(p => p.Id == partId)?.CompatibleParts ?? new List<CompatiblePartData>();
            foreach (var c in compatible)
            {
                var other = await avatarPartsManager.GetPartAsync(c.Id);
                if (other?.Gender == gender.Code)
                    return new AvatarPart { Id = other.Id, Category = other.Category };
            }
            return null;
        }

        public async Task ToggleBike()
        {
            var setup = await GetCurrentUserAvatarSetupAsync();
            var frame = setup?.Parts.FirstOrDefault(p => p.Category == FrameCategory);
            if (frame == null)
                return;
            var toRoad = !HasRoadBike();
            var owned = (await GetOwnedPartsAsync(FrameCategory)).Select(p => avatarPartsManager.GetPart(p.Id)).Where(p => p != null).ToList();
            // Picks the first owned frame of the other kind; owned frames missing from the catalog
            // were dropped above.
            var target = owned.FirstOrDefault(p => toRoad ? RoadSubcategories.Contains(p.Subcategory) : p.Subcategory == TimeTrialSubcategory);
            if (target == null)
                return;
            // The old frame's colour carries over to the new frame.
            await SaveAndGetCurrentAvatarSetupAsync(b => b.WithChangedPart(new AvatarPart { Id = target.Id, Category = FrameCategory, Color = frame.Color }));
        }

        public bool HasRoadBike()
        {
            var frame = currentSetup?.Parts.FirstOrDefault(p => p.Category == FrameCategory);
            // False when there is no frame, or when its part or subcategory is absent from the
            // catalog.
            return frame != null && RoadSubcategories.Contains(avatarPartsManager.GetPart(frame.Id)?.Subcategory);
        }

        // The catalog is awaited first: the synchronous part lookups after it would otherwise block the thread the
        // catalog's request has to finish on.
        private async Task<List<AvatarUserCategoryPartItemData>> GetOwnedPartsAsync(string category)
        {
            await avatarPartsManager.GetAllAvailablePartsAsync();
            // Asked from the server on every call, without caching; a null response gives an empty
            // list.
            return (await new GetUserCategoryPartsApiOperation(category).SendAsync(IoC.Get<IHttpRequestManager>(), QueueId.ServiceRequests))?.Parts
                   ?? new List<AvatarUserCategoryPartItemData>();
        }

        private static AvatarPartItem ToItem(PartDetailData part, bool owned) => part == null ? null : new AvatarPartItem
        {
            Id = part.Id, Category = part.Category, Gender = part.Gender, Title = part.Title, PreviewImageUrl = part.PreviewImageUrl,
            AvailableColors = part.AvailableColors, Subcategory = part.Subcategory, Owned = owned, Price = part.Price,
            PromoImageUrl = part.PromoImageUrl, Description = part.Description,
        };
    }
}
