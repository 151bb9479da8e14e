/*
 * UitkTemplateScript is the base for classes that drive a UI Toolkit element tree. It ties
 * per-frame updates and event-aggregator subscriptions to when the root is attached to a panel.
 * The constructor subscribes to attach and detach in play mode, and calls OnAttach at once if the
 * root already has a panel. OnAttach hooks Update and the throttled updater into the screens
 * manager's update event, and OnDetach removes them again. Subclasses can add throttled callbacks
 * and wire controller navigation for every focusable element under Root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Caliburn.Micro;
using JetBrains.Annotations;
using NLog;
using Sydenor.Backend.User;
using PeldaRia.Logging;

// ReSharper disable MergeCastWithTypeCheck

namespace Sydenor.UI.UIToolkit.Common.Elements.Utils
{
    public abstract class UitkTemplateScript
    {
        /// <summary>
        /// Runs an action at most once per interval. lastUpdate starts at registration time, so the
        /// first run waits a full interval: with 0.5 s registered at t=10, a call at 10.3 is
        /// skipped and one at 10.5 runs. An interval of 0 runs on every call.
        /// </summary>
        private class SparseUpdateRegistration
        {
            public Action Action { get; }
            
            private readonly float updateIntervalSec;
            private float lastUpdate;

            public void Update(float currentTime)
            {
                if (currentTime - lastUpdate < updateIntervalSec)
                {
                    return;
                }
                lastUpdate = currentTime;
                Action();
            }

            public SparseUpdateRegistration(float updateIntervalSec, Action action)
            {
                this.updateIntervalSec = updateIntervalSec;
                Action = action;
                lastUpdate = Time.time;
            }
        }
        
        private class SparseUpdateHelper
        {
            private readonly List<SparseUpdateRegistration> registrations = new List<SparseUpdateRegistration>();

            /// <summary>
            /// Iterates over a copy so callbacks can register or unregister during the pass. The
            /// Contains check skips entries removed earlier in the same pass, and entries added
            /// during the pass first run on the next one.
            /// </summary>
            public void Update()
            {
                float currentTime = Time.time;
                registrations.ToList().ForEach(x =>
                {
                    if (registrations.Contains(x))
                    {
                        x.Update(currentTime);
                    }
                });
            }

            public void Register(float updateIntervalSec, Action action)
            {
                // Null actions and negative intervals are dropped silently.
                if (action is not null && updateIntervalSec >= 0)
                {
                    registrations.Add(new SparseUpdateRegistration(updateIntervalSec, action));
                }
            }

            public void Unregister(Action action)
            {
                // Matches by delegate equality, so every registration of the same delegate is
                // removed at once.
                registrations.RemoveAll(x => x.Action == action);
            }

            public void Clear()
            {
                registrations.Clear();
            }
        }

        private ILogger log;
        private IEventAggregator messenger;

        /// <summary>
        /// The logger is created on first use, not in the constructor.
        /// </summary>
        protected ILogger Log => log ?? (log = SydenorLogger.GetLogger(this));

        public VisualElement Root { get; }

        /// <summary>
        /// A null script converts the same way as a null root.
        /// </summary>
        public static implicit operator UitkNavigation.NavTarget(UitkTemplateScript script) => script?.Root;
        
        protected global::PeldaRia.Utils.Units.UnitSystem UnitSystem { get; private set; }
        
        private readonly SparseUpdateHelper sparseUpdater = new SparseUpdateHelper();

        protected UitkTemplateScript([NotNull] VisualElement root)
        {
            Root = root;

            if (Application.isPlaying)
            {
                // Falls back to the default unit system when there is no profile manager or user.
                // Outside play mode it is never set.
                UnitSystem = IoC.Get<IUserProfileManager>()?.GetUser()?.UnitSystem ?? default;
                messenger = IoC.Get<IEventAggregator>();
                root.RegisterCallback<AttachToPanelEvent>(OnAttach);
                root.RegisterCallback<DetachFromPanelEvent>(OnDetach);
            }
            // Attach events fire only for later attachments, so a root that already has a panel is
            // attached here by hand. This runs even outside play mode.
            if (root.panel != null)
            {
                OnAttach(null);
            }
        }

        protected UitkScreen ParentScreen => UitkScreen.GetScreen(Root.panel);

        protected bool IsDetached => (Root?.panel is null);

        public void SetDisplay(bool value = true) => Root.SetDisplay(value);
        public bool GetDisplay() => Root.GetDisplay();

        protected virtual void Update()
        {
            
        }

        protected void RegisterUpdateFunc(Action func, TimeSpan updateInterval)
        {
            // The interval is converted to seconds to match Time.time.
            sparseUpdater.Register((float)updateInterval.TotalSeconds, func);
        }

        protected void UnRegisterUpdateFunc(Action func)
        {
            sparseUpdater.Unregister(func);
        }

        protected void ClearRegisteredUpdateFuncs()
        {
            sparseUpdater.Clear();
        }

        protected void AutomaticTranslation() => UitkScreen.AutomaticTranslation(Root);
        
        protected virtual void OnAttach(AttachToPanelEvent a)
        {
            // Every subscription here has a matching removal in OnDetach. A subclass override
            // should call the base so Update and the throttled callbacks stay tied to attachment.
            UitkScreensManager.Instance.UpdateEvent += Update;
            UitkScreensManager.Instance.UpdateEvent += sparseUpdater.Update;
            
            // Only IHandle implementers subscribe, and the messenger is fetched lazily if the
            // constructor did not set it.
            if(this is IHandle)
                (messenger ?? (messenger = IoC.Get<IEventAggregator>()))?.SubscribeBeginOnUIThread(this);
        }

        protected virtual void OnDetach(DetachFromPanelEvent a)
        {
            UitkScreensManager.Instance.UpdateEvent -= Update;
            UitkScreensManager.Instance.UpdateEvent -= sparseUpdater.Update;

            messenger?.Unsubscribe(this);
        }

        protected void HideAnd(Action action)
        {
            // The element is hidden before the action runs, so the action sees it already hidden.
            SetDisplay(false);
            action?.Invoke();
        }

        public void AutoNestedNavigation(
            UitkNavigation navigation, 
            UitkNavigation.NavTarget up = default, 
            UitkNavigation.NavTarget down = default,
            UitkNavigation.NavTarget left = default,
            UitkNavigation.NavTarget right = default
        )
        {
            // The query result is copied to a list before any navigation is set up. Every
            // focusable element under Root gets the same four outward targets, each paired with
            // Root.
            foreach (VisualElement element in Root.Query().Where(x => x.focusable).ToList())
            {
                element.Navigation(navigation)
                    .Left(Root, left)
                    .Right(Root, right)
                    .Up(Root, up)
                    .Down(Root, down);
            }
        }

        public void AutoNestedNavigation(
            UitkNavigation navigation, 
            UitkNavigation.NavInstruction up = default, 
            UitkNavigation.NavInstruction down = default,
            UitkNavigation.NavInstruction left = default,
            UitkNavigation.NavInstruction right = default
        )
        {
            // Same as the overload above, except that Root is put in front of each instruction
            // instead of being passed as a separate argument.
            foreach (VisualElement element in Root.Query().Where(x => x.focusable).ToList())
            {
                element.Navigation(navigation)
                    .Left(left.Prepend(Root))
                    .Right(right.Prepend(Root))
                    .Up(up.Prepend(Root))
                    .Down(down.Prepend(Root));
            }
        }
    }
}
