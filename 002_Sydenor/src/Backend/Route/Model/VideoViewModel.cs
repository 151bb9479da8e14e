/*
 * Holds the URLs, title and thumbnail of a video content item, built either from plain values or
 * from contract data.
 */
using System;
using System.Collections.Generic;
using ArApp.Bff.Model.Content.Response.Route;
using Sydenor.Backend.ContentProvider.Model;

// ReSharper disable once CheckNamespace
namespace Sydenor.Backend.Route.Model
{
    public class VideoViewModel : IContentData
    {
        public List<string> VideoUrls { get; }
        public string ThumbnailUrl { get; }
        public string Title { get; }
        
        public VideoViewModel(List<string> videoUrls, string title, string thumbnailUrl)
        {
            // The list is stored by reference, so later changes to the caller's list show up in
            // VideoUrls.
            VideoUrls = videoUrls;
            Title = title;
            ThumbnailUrl = thumbnailUrl;
        }
        
        public VideoViewModel(VideoViewModelContractData data)
        {
            // Null data throws ArgumentNullException; the contract fields, including the URL list
            // reference, are taken as they are.
            if (data is null)
            {
                throw new ArgumentNullException(
                    nameof(data),
                    "Contract data cannot be null.");
            }
            
            VideoUrls = data.VideoUrls;
            Title = data.Title;
            ThumbnailUrl = data.ThumbnailUrl;
        }
    }
}
