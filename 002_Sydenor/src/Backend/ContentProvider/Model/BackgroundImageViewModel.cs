namespace Sydenor.Backend.ContentProvider.Model
{
    public sealed class BackgroundImageViewModel : IContentData
    {
        public string    ResourcePath { get; }
        public BackgroundType Type    { get; }
        public bool           Blurred { get; }

        /// <summary>
        /// Defaults to a dynamic, unblurred background.
        /// </summary>
        public BackgroundImageViewModel(string resourcePath, BackgroundType type = BackgroundType.Dynamic, bool blurred = false)
        {
            ResourcePath = resourcePath;
            Type    = type;
            Blurred = blurred;
        }
        
        public enum BackgroundType
        {
            /// <summary>
            /// Static background = background is set and loaded during build, updates based on actual assets
            /// </summary>
            Static,
            /// <summary>
            /// Dynamic background = supports instant updates & modification without app rebuild
            /// </summary>
            Dynamic
        }
    }
}
