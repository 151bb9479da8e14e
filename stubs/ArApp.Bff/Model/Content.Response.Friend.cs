// Stand-in for the maker's BFF model (namespace ArApp.Bff.Model.Content.Response.Friend): DTOs read from the BFF's JSON, members as the app uses them.
using System;
using System.Collections.Generic;
using ArApp.Bff.Model.Response;

namespace ArApp.Bff.Model.Content.Response.Friend
{
    public class FriendTileViewModelContractData
    {
        public FriendContractData Data { get; set; }
    }
    public class FriendsHeaderViewModelContractData
    {
        public int OfflineFriendsCount { get; set; }
        public int OnlineFriendsCount { get; set; }
        public string Title { get; set; }
    }
}
