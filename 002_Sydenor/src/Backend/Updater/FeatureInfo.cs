/*
 * Read-only feature description with single strings for name, description, image, deep link and
 * button text, unlike CdnFeatureInfo, whose texts are dictionaries. All values are set only in the
 * constructor.
 */
namespace Sydenor.Backend.Updater
{
    public class FeatureInfo
    {
        public string Name { get; private set; }
        public string Description { get; private set; }
        public string ImageUrl { get; private set; }
        public string DeeplinkUrl { get; private set; }
        public string CtaButtonText { get; private set; }

        public FeatureInfo(string name, string descrption, string imageUrl, string deeplinkUrl, string ctaButtonText)
        {
            Name = name;
            Description = descrption;
            ImageUrl = imageUrl;
            DeeplinkUrl = deeplinkUrl;
            CtaButtonText = ctaButtonText;
        }
    }
}
