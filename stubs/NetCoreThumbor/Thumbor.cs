// Stand-in for NetCoreThumbor: the alignment enums of its Thumbor class that the app names.
namespace NetCoreThumbor
{
    public class Thumbor
    {
        public enum ImageHorizontalAlign
        {
            Left,
            Center,
            Right
        }

        public enum ImageVerticalAlign
        {
            Top,
            Middle,
            Bottom
        }
    }
}
