/*
 * Tile view model for one friend. It wraps the contract's inner data in a FriendData and tags
 * analytics with the type "friend" and the friend's Firebase UID. The recommendation ID and
 * caption tag go to the base tile model.
 */
using ArApp.Bff.Model.Content.Response.Friend;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.ContentProvider.Model;
using PeldaRia.Analytics;

namespace Sydenor.Backend.Friend.Model
{
    public class FriendViewModel : BaseTileViewModel
    {
        public override IAddressableViewAnalyticsData Analytics { get; }
        public FriendData Data { get; }

        public FriendViewModel(
            FriendTileViewModelContractData data,
            string recommendationId = "",
            string captionTag = null
        )
            : base(recommendationId, captionTag) {
            Data = new FriendData(data.Data);
            Analytics = new TileAddressableAnalyticsData("friend", Data.FirebaseUid);
        }
    }
}
