/*
 * Fixed ordering numbers for special screens, ranging from 98 for the tutorial to 999 for the
 * debug bar.
 */
namespace Sydenor.UI.Common.ScreenSystem
{
    public static class ScreenOrder
    {
        public static int TutorialScreen = 98;
        public static int TrainingLoading = 99;
        public static int Toasts = 100;
        public static int AdminDebugView = 998;
        public static int DebugBar = 999; 
    }
}
