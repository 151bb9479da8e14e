/*
 * Carries the URL to open and whether hardware acceleration should be tried; both can be changed
 * after construction.
 */
namespace PeldaRia.Video.SXPlayer
{
    public class SXPlayerVideoOpenParameters
    {
        public string VideoUrl { get; set; }
        public bool UseHardwareAcceleration { get; set; }
        
        public SXPlayerVideoOpenParameters(string videoUrl, bool useHardwareAcceleration)
        {
            VideoUrl = videoUrl;
            UseHardwareAcceleration = useHardwareAcceleration;
        }
    }
}
