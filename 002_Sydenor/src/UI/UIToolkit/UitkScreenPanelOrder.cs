/*
 * Fixed sort-order values for UI Toolkit panels: the legacy overlay, tutorial, loading and toasts
 * sit at 97 to 100, and the debug bar sits far above them at 999.
 */
namespace Sydenor.UI.UIToolkit
{
    public static class UitkScreenPanelOrder
    {
        public static int LegacyScreenCanvasOverlay = 97;
        public static int TutorialScreen = 98;
        public static int TrainingLoading = 99;
        public static int Toasts = 100;
        public static int DebugBar = 999;
    }
}
