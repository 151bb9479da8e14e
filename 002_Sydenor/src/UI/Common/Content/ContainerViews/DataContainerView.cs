/*
 * Abstract contract for views bound to content data: subclasses implement Init, Reload and
 * Address, and may report load state, emptiness and page importance. The shared part is an error
 * overlay whose Retry calls Reload.
 */
using System;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Views;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Content.ContainerViews
{
    public abstract class DataContainerView : ContainerView
    {
        public Action<DataLoadState> StateChanged;

        protected ErrorContainerOverlayView errorView;

        public abstract IAddressable Address { get; }

        #region Initialization

        public abstract void Init(IContentContainer container);

        #endregion

        #region Loading

        public abstract void Reload();

        public virtual bool IsNecessaryForPage => false;

        /// <summary>
        /// Views without their own loading report Ready.
        /// </summary>
        public virtual DataLoadState State => DataLoadState.Ready;

        #endregion

        #region Content

        public virtual bool EmptyContent => false;

        #endregion

        public virtual void OnPageReappeared()
        {
        }
        
        protected virtual void ShowErrorView(bool show)
        {
            // Views necessary for the page return before touching the overlay, even when asked to
            // hide it.
            if (IsNecessaryForPage)
            {
                return;
            }

            if (!show)
            {
                if (errorView != null)
                {
                    errorView.Active = false;
                }
                return;
            }

            // The overlay is created once on first show and reused; SetAsLastSibling keeps it
            // drawn above the view's other children.
            if (!errorView)
            {
                errorView = UIRect.Create<ErrorContainerOverlayView>(transform, nameof(errorView));
                errorView.Retry = Reload;
            }

            errorView.Active = true;
            errorView.SetAsLastSibling();

            NeedsLayoutChildren = true;
        }

        protected virtual void OnStateChanged(DataLoadState newState)
        {
            StateChanged?.Invoke(newState);
        }

        public virtual int RowIndex { get; set; }
    }
}
