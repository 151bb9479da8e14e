/*
 * Video origin; None is the default value 0.
 */
namespace Sydenor.UI.Sys.Video
{
    public enum VideoSource
    {
        None,
        Stream,
        File
    }
}
