/*
 * Base screen for the workout UI. On Initialize it adds a background and, unless a subclass turns
 * CreateTopBarOnInitialize off, a top bar pinned to the top edge at full width. A full-screen
 * loading indicator is created on first show, destroyed on hide, and sized to the whole screen by
 * LayoutChildren. The indicator and top-bar helpers do nothing when their view does not exist.
 * FromReferenceWidth scales lengths laid out for a 1920-wide screen.
 */
using System;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Workout.Common.LoadingIndicator;
using Sydenor.UI.Workout.Common.TopBar;
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;
using UnityEngine;

namespace Sydenor.UI.Workout.Common
{
    public class BaseWorkoutScreen : BaseScreen, IScaling<DashboardScaling>
    {
        public const string BackButtonPath = "Images/Workouts/Icons/icon-back";
        protected const float ReferenceWidth = 1920f;
        protected const float SideInset = 160f;

        protected TopBarView topBar;
        protected FullScreenLoadingIndicatorView loadingIndicatorView;

        /// <summary>
        /// A subclass that returns false gets no top bar, so the activity-indicator methods and
        /// RefreshTopBar become no-ops.
        /// </summary>
        protected virtual bool CreateTopBarOnInitialize => true;

        public virtual float VerticallScrollOffsetTop { get; } = 100f;
        public virtual float VerticallScrollOffsetBottom { get; } = 100f;

        public virtual UIScrollView GetMainScrollView() => null;

        protected override void Initialize()
        {
            base.Initialize();
            CreateBackgroundImage();

            if (CreateTopBarOnInitialize)
            {
                CreateTopBar();
            }
        }

        public void ShowActivityIndicator()
        {
            if (topBar != null)
            {
                topBar.ShowActivityIndicator();
            }
        }

        public void HideActivityIndicator()
        {
            if (topBar != null)
            {
                topBar.HideActivityIndicator();
            }
        }

        public virtual void ShowLoadingIndicator(string message = null, Action cancelAction = null)
        {
            // The view is created once and reused until HideLoadingIndicator. Setting the layout
            // flag makes the new view get its position and size on the next layout pass.
            if (loadingIndicatorView == null)
            {
                loadingIndicatorView = UIRect.Create<FullScreenLoadingIndicatorView>(transform);
                loadingIndicatorView.name = "loadingIndicatorView";
                NeedsLayoutChildren = true;
            }

            // Every call replaces both the message and the cancel action, so calling with no
            // arguments passes null for both.
            SetLoadingIndicatorMessage(message);
            SetLoadingIndicatorCancelAction(cancelAction);
        }

        public virtual void HideLoadingIndicator()
        {
            if (loadingIndicatorView != null)
            {
                Destroy(loadingIndicatorView.gameObject);
                // Clearing the field lets the next ShowLoadingIndicator create a fresh view.
                loadingIndicatorView = null;
            }
        }

        public void SetLoadingIndicatorMessage(string text)
        {
            if (loadingIndicatorView != null)
            {
                loadingIndicatorView.SetMessage(text);
            }
        }

        public void SetLoadingIndicatorCancelAction(Action action)
        {
            if (loadingIndicatorView != null)
            {
                loadingIndicatorView.SetCancelAction(action);
            }
        }

        public void RefreshTopBar()
        {
            if (topBar != null)
            {
                topBar.Refresh();
            }
        }

        private void CreateTopBar()
        {
            topBar = UIRect.Create<TopBarView>(transform);
            topBar.name = "topBar";
        }

        protected override UIDialogsView CreateDialogsView()
        {
            var view = base.CreateDialogsView();
            view.ModalOverlayColor = Colors.Workouts.Black80;
            return view;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            if (topBar != null)
            {
                topBar.Position = new Vector2(0, 0);
                topBar.Width = Width;
            }

            if (loadingIndicatorView != null)
            {
                loadingIndicatorView.Position = new Vector2(0, 0);
                loadingIndicatorView.Size = Size;
            }
        }

        /// <summary>
        /// Scales a length by the ratio of content widths, leaving out the 160-wide inset on each
        /// side. At width 1280 the ratio is 960/1600 = 0.6, so 100 becomes 60. Widths of 320 or
        /// less give 0.
        /// </summary>
        protected float FromReferenceWidth(float referenceWidth)
        {
            var width = Width;
            if (width == ReferenceWidth)
            {
                return referenceWidth;
            }

            var insetWidth = width - SideInset * 2.0f;
            const float baseWidth = ReferenceWidth - SideInset * 2.0f;
            var contentWidthRat = insetWidth / baseWidth;

            return contentWidthRat <= 0.0f ? 0.0f : contentWidthRat * referenceWidth;
        }
    }
}
