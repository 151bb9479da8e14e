/*
 * Groups fixed layout numbers for the UI by area: buttons, dialogs, tiles, side panels, charts,
 * toasts, menus and bars. Scalars are const floats, while the two-dimensional and inset values are
 * static readonly because Vector2 and Insets instances cannot be const. Many numbers recur across
 * areas, chiefly 24, 40 and the 840 content width, and several line up arithmetically, as the tile
 * comments show.
 */
using NodaTime;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Consts
{
    public static class Measures
    {
        /// <summary>
        /// Being const, these values are copied into every call site at compile time, so code in
        /// another assembly only sees a new value after it is rebuilt.
        /// </summary>
        public static class Common
        {
            public const float SeparatorHeight = 2;
            public const float SpinnerSize = 56;
            public const float LargeSpinnerSize = 100;

            public static class Spaces
            {
                /// <summary>
                /// Small 24 and Middle 40 are the two gaps repeated through this file, for example
                /// in ActionButtonsBar, ContainerView and GridView.
                /// </summary>
                public const float Small = 24;
                public const float Middle = 40;
            }
        }

        public static class Buttons
        {
            public const float TextHeight = 40;
            public const float SmallHeight = 50;
            /// <summary>
            /// Button heights rise steadily from TextHeight 40 to JumboHeight 112; LargeHeight 72
            /// equals SortingBar.Height.
            /// </summary>
            public const float MediumHeight = 64;
            public const float LargeHeight = 72;
            public const float XLargeHeight = 88;
            public const float XXLargeHeight = 96;
            public const float JumboHeight = 112;
        }

        /// <summary>
        /// These gaps only partly repeat ContainerView's: SmallSpace 24 matches, but BigSpace is 40
        /// here and 64 there.
        /// </summary>
        public static class ActionButtonsBar 
        {
            public const float BigSpace = 40;
            public const float SmallSpace = 24;
        }

        public static class SortingBar 
        {
            public const float Height = 72;
        }

        public static class Page
        {
            /// <summary>
            /// Page.Paddings uses the same 40 as ContainerView.Padding, the ContentSpace margins
            /// and Common.Spaces.Middle.
            /// </summary>
            public const float Paddings = 40;
            public const float SubtitlesHorizontalSpacing = 48;
        }

        public static class ContainerView
        {
            /// <summary>
            /// TitlesMaxWidth 840 matches LargeTileSize.x and ContentSpace.MinimumContentWidth.
            /// </summary>
            public const float TitlesMaxWidth = 840;
            public const float TitleSubtitleSpacing = 16;
            public const float TitlesBottomMargin = 40;
            public const float BottomSpacing = 80;
            public const float BigSpace = 64;
            public const float SmallSpace = 24;

            public static class Padding
            {
                public const float Top = 40;
                public const float Right = 40;
                public const float Bottom = 40;
                public const float Left = 40;
            }

            public static class GridView
            {
                /// <summary>
                /// With 24 spacing the tile widths fit exactly into 840: 3 × 264 + 2 × 24 = 840 and
                /// 2 × 408 + 24 = 840.
                /// </summary>
                public const float HorizontalSpacing = 24;
                public const float VerticalSpacing = 24;
            }
        }

        public static class Dialog 
        {
            public const float MaxHeight = 848;
            /// <summary>
            /// DefaultWidth 960 is also SidePanel.DefaultWidth and UpdateScreen.ContentWidth.
            /// </summary>
            public const float DefaultWidth = 960;
            public const float Inset = 0f;
            public const float Spacing = 48f;
            public const float LabelSpacing = 8f;
            public const float CloseInset = 40f;
        }

        public static class Tiles
        {
            public const float ContainerViewMargin = 24f;

            public const float LargeTileWidthThreshold = 600f;
            public const float MediumTileWidthThreshold = 300f;
            public const float ShadowOffset = 12;

            /// <summary>
            /// Vector2 is a struct, so readers get a copy, and the readonly field itself cannot be
            /// reassigned.
            /// </summary>
            public static readonly Vector2 SmallTileSize = new Vector2(264, 348);
            /// <summary>
            /// MediumTileSize and MediumSquareTileSize share the 408 x value used by TinyTileSize;
            /// CollectionTileSize shares SmallTileSize's 264.
            /// </summary>
            public static readonly Vector2 MediumTileSize = new Vector2(408, 556);

            public static readonly Vector2 MediumSquareTileSize = new Vector2(408, 408);
            public static readonly Vector2 LargeTileSize = new Vector2(840, 480);
            public static readonly Vector2 CollectionTileSize = new Vector2(264, 276);
            public static readonly Vector2 TinyTileSize = new Vector2(408, 144);
        }

        public static class SidePanel
        {
            public const float HorizontalInset = 80f;
            public const float VerticalInset = 40f;
            public const float OuterInset = 24f;
            public const float DefaultWidth = 960f;

            public static class SearchFilter
            {
                public const float DefaultItemHeight = 104f;
                public const float Spacing = 24f;
                public const float ItemIconSize = 48f;
                public const float InputHeight = 80f;
                public const float MaxPanelWidth = 1280f;
                
                public static class Section 
                {
                    public const float HorizontalMargin = 80f;
                    public const float VerticalMargin = 40f;
                }
            }

            public static class RideSettings
            {
                public const float DefaultItemHeight = 72f;
                public const float ItemsVerticalInset = 32f;
                public const float ButtonSpacing = 8f;
                public const float SwitchInset = 20f;
                public const float ValueSpacing = 40f;
            }
        }

        public static class Sliders
        {
            public const float Thickness = 56;
        }

        public static class Table
        {
            public const float HorizontalSpacing = 80;
            public const float RowHeight = 84;
            public const float TopMargin = 64;
            public const float BottomMargin = 80;
        }

        public static class Workout 
        {
            public static class Chart
            {
                public static readonly Insets Insets = new Insets(40, 62, 40, 65);
                public const float FtpIndicatorIndent = 32;
                public const float FtpIndicatorWidth = 112;
                public const float PlotLeftIndent = 136;
                /// <summary>
                /// PlotAxisXSpace and MinAxisYTicksStep are int while the rest of Chart is float,
                /// so they fit integer arithmetic without casts.
                /// </summary>
                public const int PlotAxisXSpace = 8;
                public const float PlotLabelSpace = 16;
                public const int MinAxisYTicksStep = 100;
                public const float  SegmentLabelTop = 24;
            }
           
        }

        public static class Toast
        {
            public const float Spacing = 40f;
            public const float Inset = 40f;
            /// <summary>
            /// Toast Height 104 equals SidePanel.SearchFilter.DefaultItemHeight, and IconSize 48
            /// equals SearchFilter.ItemIconSize and SearchBar.IconSize.
            /// </summary>
            public const float Height = 104f;
            public const float IconSize = 48f;
            public const float CloseIconSize = 40f;
            public const float MaxWidth = 1600f;
        }

        public static class UpdateScreen
        {
            public const float Inset = 48f;
            public const float BigSpacing = 48f;
            public const float SmallSpacing = 8f;
            public const float SideBarWidth = 520f;
            public const float ContentWidth = 960f;
        }

        public static class ContentSpace
        {
            public const float LeftMargin = 40f;
            public const float RightMargin = 40f;
            public const float BottomMargin = 40f;
            /// <summary>
            /// MaxDetailContentWidth 1704 is a whole number of tiles with 24 gaps: 4 × 408 + 3 ×
            /// 24, 6 × 264 + 5 × 24 and 2 × 840 + 24 all give 1704.
            /// </summary>
            public const float MaxDetailContentWidth = 1704f;
            public const float MinimumContentWidth = 840f;
        }

        public static class ContentMenu
        {
            public const float Width = 136f;
            public const float DefaultHeight = 1000f;
            public const float MenuButtonPreferredHeight = 114f;
            public const float MenuButtonCompactHeight = 80f;
            public const float ButtonPreferredHeight = 90f;
            public const float ButtonCompactHeight = 64f;
            public const float BottomMargin = 26f;
            public const float TopMargin = 40f;
            public const float DefaultSpacing = 20f;
            /// <summary>
            /// MobileSpacing is 0 against DefaultSpacing 20, and the compact heights 80 and 64 sit
            /// below the preferred ones, 114 and 90.
            /// </summary>
            public const float MobileSpacing = 0f;
            public const float ExtendedPanelWidth = 600f;
        }

        public static class SearchBar
        {
            public const float Height = 120f;
            public const float CompactHeight = 74f;
            public const float Inset = 36f;
            public const float Space = 48f;
            public const float IconSize = 48f;
        }

        public static class ToggleBar
        {
            public const float ItemSpacing = 16;
            public const float InnerOffset = 4;
            public const float Spacing = 0;
            public const float DefaultHeight = 92f;
            public const float IconSize = 32f;
            public const float Inset = 48f;
        }
        
        public static class FilterBar
        {
            public const float SeparatorWidth = 1f;
            public const float Space = 16;
            public const float SeparatorExtraSpace = 20;
        }
    }
}
