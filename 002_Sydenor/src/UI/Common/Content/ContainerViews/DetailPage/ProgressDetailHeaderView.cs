/*
 * Extends the detail header with a progress widget placed in the main box, below the components
 * that the base header lays out.
 */
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage.Widgets;
using PeldaRia.UI;

namespace Sydenor.UI.Common.Content.ContainerViews.DetailPage
{
    public class ProgressDetailHeaderView<TContainer> : DetailHeaderView<TContainer>
        where TContainer : IDataContentContainer<IContentData>
    {
        private const float ProgressTopMargin = 48;
        
        protected DetailProgressView ProgressView { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();

            ProgressView = CreateProgressView("ProgressView");
        }

        /// <summary>
        /// Virtual so subclasses can supply a different DetailProgressView. The widget is parented
        /// to MainBox, not to this view.
        /// </summary>
        protected virtual DetailProgressView CreateProgressView(string goName)
        {
            return UIRect.Create<DetailProgressView>(MainBox, goName);
        }

        /// <summary>
        /// The base layout returns the running top coordinate. The progress bar is appended below
        /// it, and the advanced coordinate is returned to the caller.
        /// </summary>
        protected override float LayoutMainBoxComponents()
        {
            float top = base.LayoutMainBoxComponents();
            LayoutProgressBar(ref top);
            return top;
        }

        protected virtual void LayoutProgressBar(ref float top)
        {
            // A missing or inactive widget takes no space, so top is returned unchanged.
            if (ProgressView == null || !ProgressView.Active)
            {
                return;
            }

            // Example: a base top of 300 and a widget height of 82 give the widget a Top of 348,
            // and 430 is returned.
            top += ProgressTopMargin;
            
            ProgressView.Width = MainBoxWidth;
            ProgressView.Top = top;
            ProgressView.Left = 0;
            
            top += ProgressView.Height;
        }
    }
}
