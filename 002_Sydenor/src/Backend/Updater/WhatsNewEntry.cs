using ArApp.Bff.Model.Response;
using Sydenor.Backend.Sys;

namespace Sydenor.Backend.Updater
{
    /// <summary>
    /// One feature of the what's new list, with an optional call to action.
    /// </summary>
    public class WhatsNewEntry
    {
        public string Name { get; }
        public string Description { get; }
        public string ImageUrl { get; }
        public RemoteAppAction Cta { get; }

        public WhatsNewEntry(WhatsNewContractData data)
        {
            Name = data.Name;
            Description = data.Description;
            ImageUrl = data.ImageUrl;
            Cta = string.IsNullOrEmpty(data.AppActionUrl) ? null : new RemoteAppAction(data.AppActionUrl, data.ActionTitle);
        }
    }
}
