// Stand-in for Caliburn.Micro's Execute/IPlatformProvider: runs actions on the UI thread through the platform provider.
using System;
using System.Threading.Tasks;

namespace Caliburn.Micro
{
    public interface IPlatformProvider
    {
        void BeginOnUIThread(Action action);
        Task OnUIThreadAsync(Action action);
        void OnUIThread(Action action);
    }

    // Used until the host sets its own provider: there is no separate UI thread, so actions run at once.
    public class DefaultPlatformProvider : IPlatformProvider
    {
        public void BeginOnUIThread(Action action) => action();

        public Task OnUIThreadAsync(Action action)
        {
            action();
            return Task.CompletedTask;
        }

        public void OnUIThread(Action action) => action();
    }

    public static class PlatformProvider
    {
        public static IPlatformProvider Current { get; set; } = new DefaultPlatformProvider();
    }

    public static class Execute
    {
        public static void BeginOnUIThread(this Action action) => PlatformProvider.Current.BeginOnUIThread(action);

        public static Task OnUIThreadAsync(this Action action) => PlatformProvider.Current.OnUIThreadAsync(action);

        public static void OnUIThread(this Action action) => PlatformProvider.Current.OnUIThread(action);
    }
}
