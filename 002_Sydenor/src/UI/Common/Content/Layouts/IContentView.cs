/*
 * Contract for a view that shows a content container, refreshes it, reports whether containers are
 * loaded, toggles an error view, and holds a retry callback.
 */
using System;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.UI.Common.Content.ContainerViews;

namespace Sydenor.UI.Common.Content.Layouts
{
    public interface IContentView
    {
        void Set(IContentContainer container);
        void Refresh(IContentContainer container);
        bool ContainersLoaded();
        void ShowErrorView(bool show);
        Action RetryLoadCallback { get; set; }
        (float, float) GetVerticalPosition(ContainerView item);
    }
}
