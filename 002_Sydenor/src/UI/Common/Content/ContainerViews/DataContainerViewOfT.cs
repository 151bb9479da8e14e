/*
 * Typed base for data container views that holds the bound container and lays out an optional
 * title and description above the content. The margin properties center content in a band at most
 * 1704 wide on regular screens, while dashboard screens use the full width minus 40 on each side.
 * Subclasses use TopMargin and LeftMargin to place their own content below the labels.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Settings;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Views;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Content.ContainerViews
{
    public abstract class DataContainerView<TContainer> : DataContainerView
        where TContainer : IContentContainer
    {
        protected TContainer ContentContainer { get; private set; }

        public override IAddressable Address => ContentContainer?.Address;

        protected UILabel titleLabel;
        private UILabel descriptionLabel;

        /// <summary>
        /// Overrides must call base so ContentContainer is stored before OnContainerSet runs.
        /// </summary>
        protected virtual void Set(TContainer container)
        {
            ContentContainer = container;
            OnContainerSet(container);
        }
        
        protected virtual void OnContainerSet(TContainer container)
        {
        }

        public void SetTitles(string title, string description = null)
        {
            // An empty title destroys any existing label; a non-empty one creates the label on
            // first use and afterwards only updates its text.
            if (title is null || string.IsNullOrEmpty(title))
            {
                if (titleLabel != null)
                {
                    Destroy(titleLabel.gameObject);
                }
            }
            else
            {
                if (titleLabel == null)
                {
                    titleLabel = LabelFactory.Design3.Create(transform, nameof(titleLabel), LabelStyles.Uppercase24, Colors.Design3.Text.Default);
                }

                titleLabel.Text = title;
            }

            if (description is null || string.IsNullOrEmpty(description))
            {
                if (descriptionLabel != null)
                {
                    Destroy(descriptionLabel.gameObject);
                }
            }
            else
            {
                if (descriptionLabel == null)
                {
                    descriptionLabel = LabelFactory.Design3.Create(transform, nameof(descriptionLabel), LabelStyles.Text24Bold, Colors.Design3.Text.Muted);
                }

                descriptionLabel.Text = description;
            }

            NeedsLayoutChildren = true;
        }

        private bool IsDashboardScreen => ContentContainer is not null &&
                                          ContentContainer.Address is not null &&
                                          ContentContainer.Address.IsOfScreen(DashboardScreenAddress.Any);
        
        /// <summary>
        /// Content starts 40 below the lowest label, or at 0 when neither label exists.
        /// </summary>
        protected float TopMargin => descriptionLabel != null
            ? descriptionLabel.Bottom + 40f
            : titleLabel != null
                ? titleLabel.Bottom + 40f
                : 0;

        /// <summary>
        /// Example: Width 2000 leaves 1920 usable, over the 1704 cap, so LeftMargin is 40 + (1920 -
        /// 1704) / 2 = 148 and HorizontalSpace is 1704.
        /// </summary>
        protected float LeftMargin => IsDashboardScreen
            ? 40f
            : Width - 80f > 1704f
                ? 40f + (Width - 80f - 1704f)/2f
                : 40f;
        
        protected float HorizontalSpace => IsDashboardScreen
            ? Width - 80f
            : Mathf.Min(Width - 80f, 1704f);

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            if (titleLabel != null)
            {
                // Labels are trimmed to at most 840 wide even when more space is available.
                titleLabel.TrimSize(Mathf.Min(HorizontalSpace, 840f));
                titleLabel.Position = new Vector2(LeftMargin, 0);
            }

            if (descriptionLabel != null)
            {
                descriptionLabel.TrimSize(Mathf.Min(HorizontalSpace, 840f));
                // The description sits 16 below the title, or at the top when there is no title.
                descriptionLabel.Position = new Vector2(LeftMargin, titleLabel != null ? titleLabel.Bottom + 16f : 0);
            }

            if (errorView != null)
            {
                // The error overlay covers the whole view.
                errorView.Position = Vector2.zero;
                errorView.Size = Size;
            }
        }
    }
}
