/*
 * Header data for a friends screen: a title plus online and offline counts. The parameterless
 * constructor leaves Title null and both counts at zero; the other constructor copies all three
 * from the contract.
 */
using ArApp.Bff.Model.Content.Response.Friend;
using Sydenor.Backend.ContentProvider.Model;

namespace Sydenor.Backend.Friend.Model
{
    public class FriendsHeaderViewModel : IContentData
    {
        public string Title { get; }
        public int OnlineFriendsCount { get; }
        public int OfflineFriendsCount { get; }

        public FriendsHeaderViewModel()
        {
        }

        public FriendsHeaderViewModel(FriendsHeaderViewModelContractData data)
        {
            Title = data.Title;
            OnlineFriendsCount = data.OnlineFriendsCount;
            OfflineFriendsCount = data.OfflineFriendsCount;
        }
    }
}
