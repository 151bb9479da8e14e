using System;
using System.Threading.Tasks;
using NLog;
using PeldaRia.Logging;
using Sydenor.UI.UIToolkit.Common.Analytics;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements.Utils
{
    /// <summary>
    /// Queries, visibility, click and toggle hookups shared by the UI Toolkit screens and widgets.
    /// </summary>
    public static class VisualElementExtensions
    {
        // The pointer in the panel root's space: the screen's y grows upward, the panel's downward.
        public static Vector2 GetRootPointerPosition(this IPanel panel) =>
            new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);

        /// <summary>
        /// A soft-disabled element keeps its place in navigation and its look is set by this
        /// class, but its click actions do not run.
        /// </summary>
        public const string SoftDisabledClassName = "soft-disabled";

        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Like Q, but a missing element is logged as an error with the path searched from.
        /// </summary>
        public static VisualElement AssertQ(this VisualElement me, string name = null, string className = null) =>
            me.AssertQ<VisualElement>(name, className);

        public static T AssertQ<T>(this VisualElement me, string name = null, string className = null) where T : VisualElement
        {
            var result = me.Q<T>(name, className);
            if (result == null)
            {
                Log.Error("Element {Type} name={Name} class={ClassName} not found under {Path}", typeof(T).Name, name, className, me.PrintPath());
            }
            return result;
        }

        public static void SetDisplay(this VisualElement me, bool value = true) =>
            me.style.display = value ? DisplayStyle.Flex : DisplayStyle.None;

        public static bool GetDisplay(this VisualElement me) => me.style.display.value != DisplayStyle.None;

        /// <summary>
        /// True when neither the element nor any of its ancestors is hidden by its display style.
        /// </summary>
        public static bool GetDisplayInHierarchy(this VisualElement me)
        {
            for (var element = me; element != null; element = element.parent)
            {
                if (!element.GetDisplay())
                    return false;
            }
            return true;
        }

        public static void SetVisible(this VisualElement me, bool value) =>
            me.style.visibility = value ? Visibility.Visible : Visibility.Hidden;

        public static System.Collections.Generic.List<VisualElement> ChildrenList(this VisualElement me) => new(me.Children());

        /// <summary>Flips the class and returns whether the element has it now.</summary>
        public static bool ToggleClass(this VisualElement me, string className)
        {
            bool enable = !me.ClassListContains(className);
            me.EnableInClassList(className, enable);
            return enable;
        }

        public static bool IsFocused(this VisualElement me) => me.focusController?.focusedElement == me;

        public static void SetTooltip(this VisualElement me, string tooltip) => me.tooltip = tooltip;

        public static void SetTextOrHide(this TextElement me, string text)
        {
            me.text = text;
            me.SetDisplay(!string.IsNullOrEmpty(text));
        }

        public static void SetSoftEnabled(this VisualElement me, bool enabled) => me.EnableInClassList(SoftDisabledClassName, !enabled);

        public static bool IsSoftEnabled(this VisualElement me) => !me.ClassListContains(SoftDisabledClassName);

        /// <summary>
        /// True once the layout pass has given the element a size.
        /// </summary>
        public static bool IsLayouted(this VisualElement me) => !float.IsNaN(me.layout.width) && !float.IsNaN(me.layout.height);

        /// <summary>
        /// Descendants stop taking pointer input; the element itself too unless includeSelf is
        /// false, e.g. when it handles the click for all of them.
        /// </summary>
        public static void DeactivateChildrenPicking(this VisualElement me, bool includeSelf = true)
        {
            me.Query().ForEach(x =>
            {
                if (x != me || includeSelf)
                {
                    x.pickingMode = PickingMode.Ignore;
                }
            });
        }

        /// <summary>
        /// The template a TemplateContainer was cloned from, to clone more of the same.
        /// </summary>
        public static VisualTreeAsset GetTemplate(this VisualElement me) => (me as TemplateContainer)?.templateSource;

        public static string PrintPath(this VisualElement me)
        {
            var path = me?.name;
            for (var parent = me?.parent; parent != null; parent = parent.parent)
            {
                path = parent.name + "/" + path;
            }
            return path;
        }

        /// <summary>
        /// Runs the action on a click, a tap or a navigation submit, unless the element is
        /// soft-disabled; the click is reported to analytics first.
        /// </summary>
        public static void Clicked(this VisualElement me, Action action, string analyticsName = null) =>
            me.Clicked(action, () => analyticsName);

        /// <summary>
        /// Like Clicked, with the analytics name read at each click (it may follow the element's
        /// state).
        /// </summary>
        public static void Clicked(this VisualElement me, Action action, Func<string> analyticsName)
        {
            void OnClick()
            {
                if (!me.IsSoftEnabled())
                {
                    return;
                }
                me.FireAnalytics(analyticsName?.Invoke());
                action?.Invoke();
            }

            me.AddManipulator(Application.isMobilePlatform
                ? new TouchClickManipulator(OnClick)
                : new MouseClickManipulator(OnClick));
        }

        /// <summary>
        /// Runs the action on a press, and again every interval while the press is held past the
        /// delay.
        /// </summary>
        public static void Clicked(this VisualElement me, Action action, TimeSpan delay, TimeSpan interval) =>
            me.Clicked(action, action, delay, interval);

        /// <summary>
        /// A short press runs the click action on release; a press held past the delay runs the
        /// hold action instead, at once and then every interval until released.
        /// </summary>
        public static void Clicked(this VisualElement me, Action click, Action hold, TimeSpan delay, TimeSpan interval)
        {
            IVisualElementScheduledItem repeat = null;
            bool held = false;

            me.RegisterCallback<PointerDownEvent>(_ =>
            {
                if (!me.IsSoftEnabled())
                {
                    return;
                }
                held = false;
                repeat?.Pause();
                repeat = me.schedule.Execute(() =>
                {
                    held = true;
                    hold?.Invoke();
                }).StartingIn((long)delay.TotalMilliseconds).Every((long)interval.TotalMilliseconds);
            });
            me.RegisterCallback<PointerUpEvent>(_ =>
            {
                repeat?.Pause();
                repeat = null;
                if (!held && me.IsSoftEnabled())
                {
                    click?.Invoke();
                }
            });
            me.RegisterCallback<PointerLeaveEvent>(_ =>
            {
                repeat?.Pause();
                repeat = null;
            });
        }

        /// <summary>
        /// Like Clicked; clicks that arrive while the action is still running are ignored.
        /// </summary>
        public static void AsyncClicked(this VisualElement me, Func<Task> action, string analyticsName = null)
        {
            var running = false;
            me.Clicked(async () =>
            {
                if (running || action == null)
                {
                    return;
                }
                running = true;
                try
                {
                    await action();
                }
                catch (Exception e)
                {
                    Log.Error(e, "Click action of {Path} failed", me.PrintPath());
                }
                finally
                {
                    running = false;
                }
            }, analyticsName);
        }

        public static void Toggled(this Toggle me, Action<bool> action, string analyticsName = null)
        {
            me.RegisterValueChangedCallback(evt =>
            {
                me.FireAnalytics(evt.newValue, analyticsName);
                action?.Invoke(evt.newValue);
            });
        }

        /// <summary>
        /// Lets directed navigation land on the slider as a whole: the slider takes the focus and
        /// its thumbs and tracker do not.
        /// </summary>
        public static void HandleNavigationFocus(this MinMaxSlider me)
        {
            me.focusable = true;
            me.Query().Where(x => x != me).ForEach(x => { x.focusable = false; });
        }
    }
}
