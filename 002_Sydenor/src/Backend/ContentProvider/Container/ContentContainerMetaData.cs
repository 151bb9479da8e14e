/*
 * Immutable title, description and background used as composite container metadata; any of the
 * three may be null.
 */
using Sydenor.Backend.ContentProvider.Model;

namespace Sydenor.Backend.ContentProvider.Container
{
    public class ContentContainerMetaData 
    {
        /// <summary>
        /// Empty builds a new all-null instance on every access, so two reads are never the same
        /// object.
        /// </summary>
        public static ContentContainerMetaData Empty => new ContentContainerMetaData(null, null, null);
        public string Title { get; }
        public string Description { get; }
        public BackgroundImageViewModel Background { get; }

        public ContentContainerMetaData(string title = null, string description = null, BackgroundImageViewModel background = null)
        {
            Title = title;
            Description = description;
            Background = background;
        }
    }
}
