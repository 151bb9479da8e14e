using System;
using Caliburn.Micro;
using Sydenor.Backend.Settings;
using Sydenor.UI.Common.Content.Layouts;
using Sydenor.UI.Common.Events.Navigation;
using Sydenor.UI.Common.Navigation;
using static Sydenor.UI.Common.Navigation.Node;
using PeldaRia.UI;
using UnityEngine;

using Object = UnityEngine.Object;

namespace Sydenor.UI.Common.Content.ContainerViews
{
    /// <summary>
    /// Base for content views: subscribes to the event aggregator on the UI thread and supplies
    /// navigation edges.
    /// </summary>
    public abstract class ContainerView : UIView
    {
        /// <summary>
        /// Debug logging needs both the logger level and the content-provider setting.
        /// </summary>
        protected bool Debug => log.IsDebugEnabled && AppConfig.DebugLog.DebugContentProviders;

        private IEventAggregator messenger;
        public Action NeedsNavigationUpdate;

        protected override void Awake()
        {
            base.Awake();

            messenger = Caliburn.Micro.IoC.Get<IEventAggregator>();
            messenger.SubscribeBeginOnUIThread(this);
        }

        /// <summary>
        /// Walks up the parent rects and returns the nearest content page, or null when none is
        /// found.
        /// </summary>
        protected IContentView GetParentContentPage()
        {
            var parentView = ParentRect;
            while (parentView != null)
            {
                if (parentView is IContentView contentView)
                {
                    return contentView;
                }

                parentView = parentView.ParentRect;
            }

            return null;
        }

        public virtual bool HasNodes() => false;

        /// <summary>
        /// By default all four navigation edges are the view's own rect; subclasses override single
        /// edges.
        /// </summary>
        public virtual NavBox GetBorderNodes(UINavigation navigation) => new NavBox(NavEdgeTop, NavEdgeRight, NavEdgeBottom, NavEdgeLeft);

        public virtual void Navigation(UINavigation navigation, NavBox surroundings)
        {
        }

        protected virtual RectTransform NavEdgeLeft
        {
            get {
                return RectTransform;
            }
        }

        protected virtual RectTransform NavEdgeRight
        {
            get {
                return RectTransform;
            }
        }

        protected virtual RectTransform NavEdgeTop
        {
            get {
                return RectTransform;
            }
        }

        protected virtual RectTransform NavEdgeBottom
        {
            get {
                return RectTransform;
            }
        }
    }
}
