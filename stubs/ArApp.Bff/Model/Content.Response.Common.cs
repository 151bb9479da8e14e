// Stand-in for the maker's BFF model (namespace ArApp.Bff.Model.Content.Response.Common): DTOs read from the BFF's JSON, members as the app uses them.
using System;
using System.Collections.Generic;

namespace ArApp.Bff.Model.Content.Response.Common
{
    public class CustomTileViewModelContractData
    {
        public string DescriptionBackgroundColor { get; set; }
        public string DescriptionColor { get; set; }
        public string DescriptionIconUrl { get; set; }
        public string DescriptionText { get; set; }
        public string Id { get; set; }
        public string TitleColor { get; set; }
        public string TitleIconUrl { get; set; }
        public string TitleText { get; set; }
        public string TopIconUrl { get; set; }
        public string AppActionUrl { get; set; }
        public string BackgroundHighlightColor { get; set; }
    }
    public class RewardTileViewModelContractData
    {
        public string Description { get; set; }
        public string Id { get; set; }
        public string ImageUrl { get; set; }
        public bool IsLocked { get; set; }
        public string Title { get; set; }
    }
}
