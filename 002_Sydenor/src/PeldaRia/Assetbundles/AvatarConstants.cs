using System.Collections.Generic;
using System.Linq;

namespace PeldaRia.Assetbundles
{
    /// <summary>
    /// The avatar part categories as the catalog and the part names spell them, and their part types.
    /// </summary>
    public static class AvatarConstants
    {
        private static readonly Dictionary<string, PartType> PartTypes = new Dictionary<string, PartType>
        {
            { "body", PartType.BodyType }, { "jersey", PartType.Jersey }, { "bibs", PartType.Bibs },
            { "helmet", PartType.Helmet }, { "shoes", PartType.Shoes }, { "glasses", PartType.Glasses },
            { "gloves", PartType.Gloves }, { "socks", PartType.Socks }, { "watch", PartType.Watch },
            { "wheels", PartType.Wheels }, { "frame", PartType.Frame }, { "hair", PartType.Hair },
            { "head", PartType.Head },
        };

        public static readonly string[] AllCategoriesStrings = PartTypes.Keys.ToArray();

        public static PartType StringToPartType(string category) => PartTypes[category];
    }
}
