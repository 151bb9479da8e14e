/*
 * Resolves TextMeshPro font assets for the UI and holds the shared font-size constants. Font
 * properties at every nesting level go through the private name-based GetFont. That method loads
 * an asset from a Resources path on first request and keeps it in one static cache, so later
 * accesses return the same object. GetFont(int, FontTypeFace) picks among the three top-level
 * faces by type face and size. InitFallbackFonts replaces TextMeshPro's global fallback list with
 * the three NotoSans assets.
 */
using System.Collections.Generic;
using NLog;
using PeldaRia.Logging;
using TMPro;
using UnityEngine;

namespace Sydenor.UI.Common.Consts
{
    public static class Fonts
    {
        /// <summary>
        /// General size scale in ascending order. LargeSize also serves as the threshold at which
        /// GetFont(int) switches proportional text to the Black weight.
        /// </summary>
        public const int SuperTinySize = 9;
        public const int ExtraTinySize = 10;
        public const int TinySize = 12;
        public const int SmallSize = 14;
        public const int RegularSize = 16;
        public const int LargeSize = 19;
        public const int XLargeSize = 25;
        public const int XXLargeSize = 36;
        public const int HugeSize = 54;

        /// <summary>
        /// Sizes for specific UI elements. Some share a value with the scale above, such as
        /// ScreenTitleSize and XXLargeSize, which are both 36. They are separate constants, so
        /// changing one leaves the other as it is.
        /// </summary>
        public const int ScreenTitleSize = 36;
        public const int ViewTitleSize = 25;
        public const int SplitDistanceSize = 28;
        public const int SplitRiderNameSize = 28;
        public const int CurrentPowerSize = 40;
        public const int CurrentValueSize = 18;
        public const int UserViewTitleSize = 28;
        public const int StatisticsMainValueSize = 34;
        public const int StatisticsTitleSize = 24;
        public const int AutoConnectDeviceSize = 24;

		
        /// <summary>
        /// Used only to warn when a fallback font fails to load.
        /// </summary>
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Formatted with a font key to give the Resources path, e.g. "WorkSans-Bold" becomes
        /// "Fonts/WorkSans-Bold".
        /// </summary>
        private const string FontResourcesPathFormat = "Fonts/{0}";

        // Font Keys
        private const string WorkSansBlackKey = "WorkSans-Black";
        private const string WorkSansBoldKey = "WorkSans-Bold";
        private const string DriveMonoExtraBoldKey = "DriveMono-Extrabold";
        
        /// <summary>
        /// One cache shared by every font property in this class and its nested classes, keyed by
        /// the name passed to GetFont(string). A null load result is cached too, so a missing asset
        /// is not looked up again.
        /// </summary>
        private static readonly Dictionary<string, TMP_FontAsset> fontCache = new Dictionary<string, TMP_FontAsset>();

        /// <summary>
        /// Each access goes through the cache, and only the first access loads from Resources.
        /// </summary>
        public static TMP_FontAsset WorkSansBold => GetFont(WorkSansBoldKey);

        public static TMP_FontAsset WorkSansBlack => GetFont(WorkSansBlackKey);

        public static TMP_FontAsset DriveMonoExtraBold => GetFont(DriveMonoExtraBoldKey);
        
        /// <summary>
        /// Fallback assets load from this folder directly, not through FontResourcesPathFormat or
        /// the cache.
        /// </summary>
        private const string FallbackFontsPath = "Fonts/Fallback";
        private const string NotoSansJPMedium = "NotoSansJP-Medium SDF";
        private const string NotoSansKRMedium = "NotoSansKR-Medium SDF";
        private const string NotoSansSCMedium = "NotoSansSC-Medium SDF";

        /// <summary>
        /// Sets up fallback fonts to support multiple languages.
        /// </summary>
        public static void InitFallbackFonts()
        {
            // Clears the fallback fonts asset preset in TextMeshPro..
            var fallbackFonts = TMP_Settings.fallbackFontAssets;
            // With no fallback list in the TextMeshPro settings there is nothing to clear or fill,
            // so the method returns without loading any asset.
            if (fallbackFonts == null)
            {
                return;
            }

            // Clearing first means the list ends up holding only the assets added below, so a
            // second call does not add duplicates.
            fallbackFonts.Clear();

            // Individually add our fallback fonts to the list.
            void AddFallbackFont(string fontAssetName)
            {
                // The path is, for example, "Fonts/Fallback/NotoSansJP-Medium SDF". Resources.Load
                // returns null when nothing is found there.
                var fontAsset = Resources.Load<TMP_FontAsset>($"{FallbackFontsPath}/{fontAssetName}");
                if (fontAsset != null)
                {
                    fallbackFonts.Add(fontAsset);
                    return;
                }

                // A failed load is only logged and the remaining fonts are still tried, so the
                // list may end up with fewer than three entries.
                Log.Warn("Fallback font asset {FontAssetName} failed to load", fontAssetName);
            }

            // The list order follows these calls, and TextMeshPro consults fallback fonts in list
            // order.
            AddFallbackFont(NotoSansJPMedium);
            AddFallbackFont(NotoSansKRMedium);
            AddFallbackFont(NotoSansSCMedium);
        }

        /// <summary>
        /// Monospaced always yields DriveMonoExtraBold, whatever the size. Proportional yields
        /// WorkSansBlack from LargeSize (19) upward and WorkSansBold below it: 16 gives Bold, while
        /// 19 and 25 give Black. Any other type face returns null.
        /// </summary>
        public static TMP_FontAsset GetFont(int fontSize, FontTypeFace typeFace = FontTypeFace.Proportional)
        {
            if (typeFace == FontTypeFace.Monospaced)
            {
                return DriveMonoExtraBold;
            }

            if (typeFace == FontTypeFace.Proportional)
            {
                return fontSize >= LargeSize ? WorkSansBlack : WorkSansBold;
            }

            return null;
        }

        private static TMP_FontAsset GetFont(string fontName)
        {
            // A cache hit returns the stored asset, which is null if the earlier load found
            // nothing.
            if (fontCache.ContainsKey(fontName))
            {
                return fontCache[fontName];
            }

            var font = Resources.Load<TMP_FontAsset>(string.Format(FontResourcesPathFormat, fontName));
            fontCache.Add(fontName, font);
            return font;
        }

        public static class Design3
        {
            /// <summary>
            /// Plain sizes named by their value. Nothing in this class maps them to a font face.
            /// </summary>
            public const int Size12 = 12;
            public const int Size14 = 14;
            public const int Size16 = 16;
            public const int Size18 = 18;
            public const int Size20 = 20;
            public const int Size22 = 22;
            public const int Size24 = 24;
            public const int Size28 = 28;
            public const int Size32 = 32;
            public const int Size36 = 36;
            public const int Size40 = 40;
            public const int Size48 = 48;
            public const int Size56 = 56;
            public const int Size60 = 60;
            public const int Size64 = 64;
            public const int Size72 = 72;
            public const int Size84 = 84;
            public const int Size96 = 96;
            public const int Size120 = 120;
            public const int Size220 = 220;

            public static class HeadingPro
            {
                /// <summary>
                /// The keys include the Design3 subfolder, so DoubleRegular500Key loads from
                /// "Fonts/Design3/Heading-Pro-Double-Regular". These keys are public, unlike the
                /// top-level font keys.
                /// </summary>
                public const string DoubleRegular500Key = "Design3/Heading-Pro-Double-Regular";
                public const string DoubleBold600Key = "Design3/Heading-Pro-Double-Bold";
                public const string DoubleExtraBold700Key = "Design3/Heading-Pro-Double-ExtraBold";
                public const string ExtraBoldItalic800Key = "Design3/Heading-Pro-Extrabold-Italic";

                public static TMP_FontAsset DoubleRegular500 => GetFont(DoubleRegular500Key);

                public static TMP_FontAsset DoubleBold600 => GetFont(DoubleBold600Key);

                public static TMP_FontAsset DoubleExtraBold700 => GetFont(DoubleExtraBold700Key);

                public static TMP_FontAsset ExtraBoldItalic800 => GetFont(ExtraBoldItalic800Key);
            }
        }

        /// <summary>
        /// Fonts of the workout screens, under the Workouts subfolder, e.g.
        /// "Fonts/Workouts/Roboto-Bold"; the number is the weight.
        /// </summary>
        public static class Workouts
        {
            /// <summary>
            /// The Workouts prefix keeps these keys distinct from the top-level names in the shared
            /// cache.
            /// </summary>
            public static TMP_FontAsset Roboto400 => GetFont("Workouts/Roboto-Regular");
            public static TMP_FontAsset Roboto500 => GetFont("Workouts/Roboto-Medium");
            public static TMP_FontAsset Roboto700 => GetFont("Workouts/Roboto-Bold");
            public static TMP_FontAsset Roboto900 => GetFont("Workouts/Roboto-Black");
            public static TMP_FontAsset FiraSansCondensed400 => GetFont("Workouts/FiraSansCondensed-Regular");
            public static TMP_FontAsset FiraSansCondensed700 => GetFont("Workouts/FiraSansCondensed-Bold");
            public static TMP_FontAsset FiraSansCondensed800 => GetFont("Workouts/FiraSansCondensed-ExtraBold");
            public static TMP_FontAsset BarlowCondensed400 => GetFont("Workouts/BarlowCondensed-Regular");
        }
    }
}
