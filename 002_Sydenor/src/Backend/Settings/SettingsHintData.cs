/*
 * Builds a settings hint for display from a server contract. The title is translated from the
 * contract's type, while the description and image URL are copied as given.
 */
using ArApp.Bff.Model.Response;

namespace  Sydenor.Backend.Settings
{
    public class SettingsHintData
    {
        public string Title { get; }
        public string Description { get; }
        public string ImageUrl { get; }
        
        public SettingsHintData(SettingsHintContractData contractData)
        {
            Title = SettingsTypeExtensions.ConvertToSettingsType(contractData.Type).GetTranslatedTitle();
            Description = contractData.Description;
            ImageUrl = contractData.Url;
        }
    }
}
