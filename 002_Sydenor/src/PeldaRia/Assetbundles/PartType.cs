/*
 * Explicit values keep each member's number fixed even if lines are reordered. The number 9 is
 * unused, so Wheels is 10 and Head is 13.
 */
using System;

namespace PeldaRia.Assetbundles
{
    //sport supported only now
    [Serializable]
    public enum PartType
    {
        BodyType = 0,
        Jersey = 1,
        Bibs = 2,
        Helmet = 3,
        Shoes = 4,
        Glasses = 5,
        Gloves = 6,
        Socks = 7,
        Watch = 8,

        Wheels = 10,
        Frame = 11,

        Hair = 12,
        Head = 13,
    }
}
