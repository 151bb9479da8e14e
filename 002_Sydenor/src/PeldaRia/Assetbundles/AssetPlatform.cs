/*
 * Asset bundle platforms; Android and iOS each appear twice, with different suffixes.
 */
namespace PeldaRia.Assetbundles
{
    public enum AssetPlatform
    {
        AndroidAstc, AndroidEtc2, IosAstc, IosPvrtc, MacOs, TvOs, Windows
    }
}
