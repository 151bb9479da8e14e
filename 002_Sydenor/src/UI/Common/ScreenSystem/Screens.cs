using System;
using Sydenor.Backend.ContentProvider;
using Sydenor.UI.Common.Content.Screens;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.UIToolkit;
using Sydenor.UI.UIToolkit.Common.Dialogs;

namespace Sydenor.UI.Common.ScreenSystem
{
    /// <summary>
    /// Local screen navigation stack.
    /// Provides simple methods for navigation push/pop.
    /// </summary>
    public static class Screens
    { 
        /// <summary>
        /// All calls go through the ScreenStack owned by UIController.Instance, which must exist
        /// before any of these are used.
        /// </summary>
        private static ScreenStack Instance => UIController.Instance.ScreenStack;

        public static IScreen TopScreen => Instance.TopScreen;

        /// <summary>
        /// Add new screen to the navigation stack.
        /// Top (last) screen becomes visible.
        /// </summary>
        public static void Push(IScreen screen) =>
            Instance.Push(screen);
        
        /// <summary>
        /// Remove screen from local navigation stack.
        /// </summary>
        /// <param name="screen">Screen to be removed from stack.</param>
        /// <param name="closeScreen">If false, screen will be removed from stack, but not destroyed.</param>
        public static void Pop(IScreen screen, bool closeScreen = true) =>
            Instance.Pop(screen, closeScreen);

        /// <summary>
        /// Pop all screens above (and excluding) screen
        /// </summary>
        public static bool TryPopTo(IScreen screen) =>
            Instance.TryPopTo(screen);
        
        /// <summary>
        /// Pop all screens above (and excluding) screen
        /// </summary>
        public static void PopTo(IScreen screen) =>
            Instance.PopTo(screen);
        
        /// <summary>
        /// Pop   all screens above screen except for those which match the predicate.
        /// </summary>
        public static void PopAbove(IScreen screen, Predicate<IScreen> doNotPopException = null) =>
            Instance.PopAbove(screen, doNotPopException);

        /// <summary>
        /// Pop all screens above screen if screen is in stack or push screen if not
        /// </summary>
        public static void NavigateTo(IScreen screen) =>
            Instance.NavigateTo(screen);
        
        /// <summary>
        /// Pop all screens above first (root) screen and return it
        /// </summary>
        public static IScreen PopToFirst() =>
            Instance.PopToFirst();

        
        /// <summary>
        /// Clear stack and close all screens.
        /// </summary>
        public static void Clear() =>
            Instance.Clear();
        
        /// <summary>
        /// Push screen specified by provided screen address.
        /// </summary>
        public static IScreen Push(IScreenAddress screenAddress) =>
            Instance.Push(screenAddress);
        
        /// <summary>
        /// Pop all screens above the last screen of the same screen type, or push new screen if there is none.
        /// </summary>
        public static IScreen NavigateTo(IScreenAddress screenAddress) =>
            Instance.NavigateTo(screenAddress);
        
        /// <summary>
        /// Remove screens from stack that match the predicate.
        /// </summary>
        /// <param name="screenName">Only used for error messages</param>
        /// <param name="closeScreen">If false, screen will be removed from stack, but not destroyed.</param>
        public static bool Remove(Predicate<IScreen> predicate, string screenName = null, bool closeScreen = true) =>
            Instance.Remove(predicate, screenName, closeScreen);

        /// <summary>
        /// Remove screen from stack.
        /// </summary>
        /// <param name="closeScreen">If false, screen will be removed from stack, but not destroyed.</param>
        public static bool Remove(IScreen screen, bool closeScreen = true) =>
            Instance.Remove(screen, closeScreen);

        /// <summary>
        /// Gets last screen satisfying the provided predicate.
        /// </summary>
        public static IScreen GetScreen(Predicate<IScreen> predicate) =>
            Instance.GetScreen(predicate);

        /// <summary>
        /// Gets last screen of type T. Optionally you can pass predicate to make additional checks.
        /// </summary>
        public static T GetScreen<T>(Predicate<T> predicate = null) where T : class, IScreen =>
            Instance.GetScreen(predicate);

        /// <summary>
        /// Null when the top screen has no address.
        /// </summary>
        public static IScreenAddress CurrentAddress => Instance.CurrentAddress;

        public static bool IsTopScreenUitk => TopScreen is UitkScreen;

        /// <summary>
        /// Does nothing when the top screen is not a UITK screen.
        /// </summary>
        public static void ShowUitkDialog(UitkDialog dialog, bool showCloseButton = true)
        {
            if (TopScreen is UitkScreen uitkScreen)
            {
                uitkScreen.ShowDialog(dialog, showCloseButton);
            }
        }

        /// <summary>
        /// Only creates the screen; it is not pushed onto the stack.
        /// </summary>
        public static TScreen Create<TScreen>() where TScreen : UitkScreen
        {
            return UitkScreensManager.Instance.InstantiateScreen<TScreen>();
        }
    }
}
