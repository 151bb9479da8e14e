using ArApp.Bff.Model.Content;
using UnityEngine;

namespace Sydenor.Backend.ContentProvider.Container
{
    public enum SwimLanePresentationStyle
    {
        /// <summary>
        /// Each style sets the tile aspect ratio noted beside it.
        /// </summary>
        Tiny, // cca 225:322 ratio
        Small, // 3:4 ratio
        SmallSquare, // 1:1 used for tiles with logo eg. Swimlane collection
        Medium, // 16:9 
        MediumSquare, // 1:1 used for squared promo tiles
        Large, // 16.:10 aspect ratio and longest width
        Regular = Medium // the lane style when the server sends none
    }
}
