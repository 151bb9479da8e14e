// Stand-in for Unity's UI Toolkit element tree (UnityEngine.UIElements.VisualElement, queries, scheduler, panel): plain objects, a default column layout, no flex engine or renderer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    /// <summary>
    /// The tree, and the scheduler's static list of timed callbacks, only do anything once a root
    /// gets a Panel. Layout is worked out on demand from inline style lengths, and UpdateLayout
    /// sends GeometryChangedEvent where a layout changed. Events go through Dispatch, which
    /// trickles down from the root, reaches the target and then bubbles up. Tick runs the scheduled
    /// callbacks once per frame.
    /// </summary>
    public enum PickingMode { Position, Ignore }
    [Flags] public enum UsageHints { None = 0, DynamicTransform = 1, GroupTransform = 2, MaskContainer = 4, DynamicColor = 8 }
    public enum TrickleDown { NoTrickleDown, TrickleDown }

    public interface IPanel
    {
        VisualElement visualTree { get; }
        FocusController focusController { get; }
    }

    internal sealed class Panel : IPanel
    {
        public Panel(VisualElement root) { visualTree = root; focusController = new FocusController(); }
        public VisualElement visualTree { get; }
        public FocusController focusController { get; }
    }

    public class FocusController
    {
        public Focusable focusedElement { get; internal set; }
    }

    public abstract class Focusable : CallbackEventHandler
    {
        public virtual bool focusable { get; set; }
        public bool delegatesFocus { get; set; }
        public virtual FocusController focusController => (this as VisualElement)?.panel?.focusController;

        /// <summary>
        /// The old element is blurred completely before this one gets focus, so events come as
        /// FocusOut, Blur, FocusIn, Focus, with no related target set. Unity interleaves them as
        /// FocusOut, FocusIn, Blur, Focus.
        /// </summary>
        public virtual void Focus()
        {
            var fc = focusController;
            if (fc == null || !focusable || fc.focusedElement == this) return;
            var old = fc.focusedElement;
            old?.Blur();
            fc.focusedElement = this;
            using (var e = FocusInEvent.GetPooled()) SendEvent(e);
            using (var e = FocusEvent.GetPooled()) SendEvent(e);
        }

        public virtual void Blur()
        {
            var fc = focusController;
            if (fc == null || fc.focusedElement != this) return;
            fc.focusedElement = null;
            using (var e = FocusOutEvent.GetPooled()) SendEvent(e);
            using (var e = BlurEvent.GetPooled()) SendEvent(e);
        }
    }

    public interface ITransform
    {
        Vector3 position { get; set; }
        Quaternion rotation { get; set; }
        Vector3 scale { get; set; }
    }

    public class VisualElement : Focusable, ITransform
    {
        private readonly List<VisualElement> children = new();
        private readonly List<string> classes = new();
        private IPanel ownPanel;
        private Rect? lastLayout;

        public VisualElement() { style = new InlineStyle(this); pickingMode = PickingMode.Position; }

        public string name { get; set; }
        public object userData { get; set; }
        public string tooltip { get; set; }
        public PickingMode pickingMode { get; set; }
        public UsageHints usageHints { get; set; }
        public IStyle style { get; }
        /// <summary>
        /// This casts the inline style, so it reports only values set in code or inline UXML. It
        /// never reports style sheet rules or computed sizes, unlike Unity's resolved values.
        /// </summary>
        public IResolvedStyle resolvedStyle => (IResolvedStyle)style;
        public VisualElementStyleSheetSet styleSheets { get; } = new();
        public ITransform transform => this;
        Vector3 ITransform.position { get; set; }
        Quaternion ITransform.rotation { get; set; } = Quaternion.identity;
        Vector3 ITransform.scale { get; set; } = Vector3.one;
        public Action<MeshGenerationContext> generateVisualContent { get; set; }

        public bool visible
        {
            get => style.visibility.value == Visibility.Visible;
            set => style.visibility = value ? Visibility.Visible : Visibility.Hidden;
        }

        private bool enabledSelf = true;
        public bool enabledInHierarchy => enabledSelf && (parent == null || parent.enabledInHierarchy);
        /// <summary>
        /// Only a flag is set here. Unity's SetEnabled also toggles the disabled pseudo-state, so
        /// :disabled rules and disabled styling never apply in this stub.
        /// </summary>
        public void SetEnabled(bool value) => enabledSelf = value;

        // No flex engine runs: a panel's root fills the screen, other elements take their own left/top/right/bottom/width/height
        // styles, else UI Toolkit's default column: an element spans its parent's width, stands below the siblings before it
        // (those absolute or not displayed aside) and is as high as its content (a text, or a text element that holds nothing, a
        // line of its font size, 12 px unless set; else its children); an element in no panel has not been laid out (NaN).
        public Rect layout =>
            ownPanel != null ? new Rect(0, 0, Screen.width, Screen.height)
            : panel == null ? new Rect(float.NaN, float.NaN, float.NaN, float.NaN)
            : LayoutIn(parent.layout, parent.children.TakeWhile(c => c != this).Where(c => c.InFlow).Sum(c => c.FlowHeight));

        // The rect in the parent's rect pl, below the height above of the siblings before it.
        private Rect LayoutIn(Rect pl, float above)
        {
            var s = style;
            float pw = pl.width, ph = pl.height, x = Px(s.left, pw), y = Px(s.top, ph);
            var w = Set(s.width) ? Px(s.width, pw) : Set(s.left) && Set(s.right) ? pw - x - Px(s.right, pw) : pw;
            var h = Set(s.height) ? Px(s.height, ph) : Set(s.top) && Set(s.bottom) ? ph - y - Px(s.bottom, ph) : ContentHeight;
            return new Rect(x, InFlow ? y + above : y, w, h);
        }

        private bool InFlow => style.position.value != Position.Absolute && style.display.value != DisplayStyle.None;
        private float FlowHeight => Set(style.height) && style.height.value.unit == LengthUnit.Pixel ? style.height.value.value : ContentHeight;
        private float ContentHeight => this is TextElement t && (!string.IsNullOrEmpty(t.text) || children.Count == 0) ? Set(style.fontSize) ? style.fontSize.value.value : 12f
            : children.Where(c => c.InFlow).Sum(c => c.FlowHeight);
        private static bool Set(StyleLength l) => l.keyword == StyleKeyword.Undefined;

        // An element without a width (height) but with both edges set spans between them.
        public void StretchToParentSize()
        {
            style.position = Position.Absolute;
            style.left = style.top = style.right = style.bottom = 0;
        }

        // The layout pass of a frame: sends GeometryChangedEvent to each element first laid out or whose layout changed.
        internal void UpdateLayout() => UpdateLayout(layout);

        private void UpdateLayout(Rect now)
        {
            if (lastLayout != now)
            {
                using var e = GeometryChangedEvent.GetPooled(lastLayout ?? default, now);
                lastLayout = now;
                SendEvent(e);
            }
            var above = 0f;
            foreach (var c in children.ToArray())
            {
                if (c.parent != this) continue;
                c.UpdateLayout(c.LayoutIn(now, above));
                if (c.InFlow) above += c.FlowHeight;
            }
        }

        private static float Px(StyleLength l, float of) =>
            l.keyword != StyleKeyword.Undefined ? 0f : l.value.unit == LengthUnit.Percent ? l.value.value * of / 100f : l.value.value;

        /// <summary>
        /// This spans the whole layout size, whereas Unity's contentRect leaves out padding and
        /// border.
        /// </summary>
        public Rect contentRect => new(0, 0, layout.width, layout.height);
        /// <summary>
        /// Only parent layout offsets are added. The transform's position, rotation and scale are
        /// ignored here, where Unity applies them, and the coordinate conversions below inherit
        /// this.
        /// </summary>
        public Rect worldBound
        {
            get
            {
                var r = layout;
                if (parent == null) return r;
                var p = parent.worldBound;
                return new Rect(p.x + r.x, p.y + r.y, r.width, r.height);
            }
        }

        public Vector2 ChangeCoordinatesTo(VisualElement dest, Vector2 point)
        {
            var from = worldBound;
            var to = dest.worldBound;
            return new Vector2(point.x + from.x - to.x, point.y + from.y - to.y);
        }

        public Vector2 WorldToLocal(Vector2 p) => new(p.x - worldBound.x, p.y - worldBound.y);

        public Rect ChangeCoordinatesTo(VisualElement dest, Rect rect) => new Rect(ChangeCoordinatesTo(dest, rect.position), rect.size);

        public Rect WorldToLocal(Rect r) => new Rect(WorldToLocal(r.position), r.size);

        // Hierarchy
        public VisualElement parent { get; private set; }
        public virtual VisualElement contentContainer => this;
        public Hierarchy hierarchy => new(this);
        public IPanel panel => ownPanel ?? parent?.panel;

        public int childCount => contentContainer == this ? children.Count : contentContainer.childCount;
        public VisualElement this[int index] => ElementAt(index);
        public VisualElement ElementAt(int index) => contentContainer == this ? children[index] : contentContainer.ElementAt(index);
        public int IndexOf(VisualElement element) => contentContainer == this ? children.IndexOf(element) : contentContainer.IndexOf(element);
        public IEnumerable<VisualElement> Children() => contentContainer == this ? children.ToArray() : contentContainer.Children();

        public void Add(VisualElement child)
        {
            if (contentContainer != this) { contentContainer.Add(child); return; }
            HierarchyInsert(children.Count, child);
        }

        public void Insert(int index, VisualElement child)
        {
            if (contentContainer != this) { contentContainer.Insert(index, child); return; }
            HierarchyInsert(index, child);
        }

        public void Remove(VisualElement child)
        {
            if (contentContainer != this) { contentContainer.Remove(child); return; }
            if (child?.parent != this) throw new ArgumentException("This VisualElement is not my child");
            HierarchyRemove(child);
        }

        public void RemoveAt(int index)
        {
            if (contentContainer != this) { contentContainer.RemoveAt(index); return; }
            HierarchyRemove(children[index]);
        }

        public void Clear()
        {
            if (contentContainer != this) { contentContainer.Clear(); return; }
            foreach (var c in children.ToArray()) HierarchyRemove(c);
        }

        public void Sort(Comparison<VisualElement> comp)
        {
            if (contentContainer != this) { contentContainer.Sort(comp); return; }
            children.Sort(comp);
        }

        public void RemoveFromHierarchy() => parent?.HierarchyRemove(this);

        public bool Contains(VisualElement child)
        {
            for (var e = child; e != null; e = e.parent)
                if (e == this) return true;
            return false;
        }

        public void BringToFront()
        {
            if (parent == null) return;
            parent.children.Remove(this);
            parent.children.Add(this);
        }

        public void SendToBack()
        {
            if (parent == null) return;
            parent.children.Remove(this);
            parent.children.Insert(0, this);
        }

        public void PlaceBehind(VisualElement sibling)
        {
            if (sibling.parent == null) throw new ArgumentException("Sibling has no parent");
            RemoveFromHierarchy();
            sibling.parent.HierarchyInsert(sibling.parent.children.IndexOf(sibling), this);
        }

        internal void HierarchyInsert(int index, VisualElement child)
        {
            if (child == null) throw new ArgumentNullException(nameof(child));
            if (child == this) throw new ArgumentException("Cannot insert element as its own child");
            if (child.parent == this && children.IndexOf(child) < index) index--;
            child.RemoveFromHierarchy();
            children.Insert(index, child);
            child.parent = this;
            if (panel != null) child.SendAttach(panel, true);
        }

        internal void HierarchyRemove(VisualElement child)
        {
            var p = child.panel;
            children.Remove(child);
            if (p != null) child.SendAttach(p, false);
            child.parent = null;
        }

        internal void SetPanel(IPanel p) => ownPanel = p;

        private void SendAttach(IPanel p, bool attach)
        {
            if (attach) { using var e = AttachToPanelEvent.GetPooled(); SendEvent(e); }
            else { using var e = DetachFromPanelEvent.GetPooled(); SendEvent(e); lastLayout = null; }
            foreach (var c in children.ToArray()) c.SendAttach(p, attach);
        }

        public readonly struct Hierarchy
        {
            private readonly VisualElement owner;
            internal Hierarchy(VisualElement owner) { this.owner = owner; }
            public VisualElement parent => owner.parent;
            public int childCount => owner.children.Count;
            public VisualElement this[int index] => owner.children[index];
            public VisualElement ElementAt(int index) => owner.children[index];
            public int IndexOf(VisualElement e) => owner.children.IndexOf(e);
            public IEnumerable<VisualElement> Children() => owner.children.ToArray();
            public void Add(VisualElement child) => owner.HierarchyInsert(owner.children.Count, child);
            public void Insert(int index, VisualElement child) => owner.HierarchyInsert(index, child);
            public void Remove(VisualElement child) => owner.HierarchyRemove(child);
            public void RemoveAt(int index) => owner.HierarchyRemove(owner.children[index]);
            public void Clear() { foreach (var c in owner.children.ToArray()) owner.HierarchyRemove(c); }
        }

        // Class list. The app's style sheets are not here, so a view declares a transition inline (UXML style attribute,
        // transition-property and transition-duration): a class change on such an element runs it, and it ends with a
        // TransitionEndEvent for its properties once the duration has passed.
        internal string[] transitionProperties = { "all" };
        internal float transitionSeconds;
        public void ClearClassList() => classes.Clear();
        public void AddToClassList(string className) { if (!classes.Contains(className)) { classes.Add(className); RunTransition(); } }
        public void RemoveFromClassList(string className) { if (classes.Remove(className)) RunTransition(); }

        private void RunTransition()
        {
            if (transitionSeconds <= 0) return;
            schedule.Execute(() =>
            {
                using var end = TransitionEndEvent.GetPooled();
                end.stylePropertyNames.AddRange(transitionProperties.Select(p => (StylePropertyName)p));
                SendEvent(end);
            }).StartingIn((long)(transitionSeconds * 1000));
        }
        public bool ClassListContains(string cls) => classes.Contains(cls);
        public void EnableInClassList(string className, bool enable)
        {
            if (enable) AddToClassList(className); else RemoveFromClassList(className);
        }

        // Drawing and manipulators
        public void MarkDirtyRepaint() => generateVisualContent?.Invoke(new MeshGenerationContext(this));
        public IVisualElementScheduler schedule => new Scheduler(this);

        private readonly List<IManipulator> manipulators = new();
        public void AddManipulator(IManipulator manipulator) { manipulators.Add(manipulator); manipulator.target = this; }
        public void RemoveManipulator(IManipulator manipulator) { manipulators.Remove(manipulator); manipulator.target = null; }

        // Old-style UXML factory base of custom elements.
        public class UxmlFactory : UxmlFactory<VisualElement, UxmlTraits> { }
        public class UxmlTraits : UIElements.UxmlTraits
        {
            protected UxmlStringAttributeDescription m_Name = new() { name = "name" };
            public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
            {
                base.Init(ve, bag, cc);
                ve.name = m_Name.GetValueFromBag(bag, cc);
            }
        }

        // Dispatch: trickle down from the root, at the target, then bubble up.
        internal void Dispatch(EventBase evt)
        {
            evt.target ??= this;
            var path = new List<VisualElement>();
            for (var e = parent; e != null; e = e.parent) path.Add(e);
            for (var i = path.Count - 1; i >= 0 && !evt.isPropagationStopped; i--)
                path[i].Invoke(evt, PropagationPhase.TrickleDown);
            if (!evt.isPropagationStopped) Invoke(evt, PropagationPhase.AtTarget);
            if (evt.bubbles)
                foreach (var e in path)
                {
                    if (evt.isPropagationStopped) break;
                    e.Invoke(evt, PropagationPhase.BubbleUp);
                }
            evt.currentTarget = null;
            evt.propagationPhase = PropagationPhase.None;
        }

        public override string ToString() => $"{GetType().Name} {name}";
    }

    public class VisualElementStyleSheetSet
    {
        private readonly List<StyleSheet> sheets = new();
        public int count => sheets.Count;
        public void Add(StyleSheet sheet) { if (!sheets.Contains(sheet)) sheets.Add(sheet); }
        public bool Remove(StyleSheet sheet) => sheets.Remove(sheet);
        public bool Contains(StyleSheet sheet) => sheets.Contains(sheet);
        public void Clear() => sheets.Clear();
    }

    public class StyleSheet : ScriptableObject { }

    public static class UQueryExtensions
    {
        public static VisualElement Q(this VisualElement e, string name = null, params string[] classes) => e.Query<VisualElement>(name, classes).First();
        public static VisualElement Q(this VisualElement e, string name = null, string className = null) => e.Query<VisualElement>(name, className).First();
        public static T Q<T>(this VisualElement e, string name = null, params string[] classes) where T : VisualElement => e.Query<T>(name, classes).First();
        public static T Q<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement => e.Query<T>(name, className).First();
        public static UQueryBuilder<VisualElement> Query(this VisualElement e, string name = null, params string[] classes) => e.Query<VisualElement>(name, classes);
        public static UQueryBuilder<VisualElement> Query(this VisualElement e, string name = null, string className = null) => e.Query<VisualElement>(name, className);
        public static UQueryBuilder<T> Query<T>(this VisualElement e, string name = null, params string[] classes) where T : VisualElement =>
            new(e, x => (name == null || x.name == name) && (classes == null || classes.All(c => c == null || x.ClassListContains(c))));
        public static UQueryBuilder<T> Query<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement =>
            new(e, x => (name == null || x.name == name) && (className == null || x.ClassListContains(className)));
    }

    // Depth-first search over the element and its whole hierarchy, the element itself included.
    public readonly struct UQueryBuilder<T> : IEnumerable<T> where T : VisualElement
    {
        private readonly VisualElement root;
        private readonly Func<T, bool> match;

        public UQueryBuilder(VisualElement root) : this(root, null) { }
        internal UQueryBuilder(VisualElement root, Func<T, bool> match) { this.root = root; this.match = match; }

        public UQueryBuilder<T> Where(Func<T, bool> selector)
        {
            var m = match;
            return new UQueryBuilder<T>(root, x => (m == null || m(x)) && selector(x));
        }

        public UQueryBuilder<T> Name(string name) => Where(x => x.name == name);
        public UQueryBuilder<T> Class(string className) => Where(x => x.ClassListContains(className));
        public UQueryBuilder<T> Build() => this;
        public T First() => Find().FirstOrDefault();
        public T Last() => Find().LastOrDefault();
        public List<T> ToList() => Find().ToList();
        public void ToList(List<T> results) => results.AddRange(Find());
        public void ForEach(Action<T> action) { foreach (var e in Find().ToList()) action(e); }
        public List<TType> ForEach<TType>(Func<T, TType> func) => Find().Select(func).ToList();
        public IEnumerator<T> GetEnumerator() => Find().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private IEnumerable<T> Find()
        {
            if (root == null) yield break;
            var stack = new Stack<VisualElement>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                var e = stack.Pop();
                if (e is T t && (match == null || match(t))) yield return t;
                var h = e.hierarchy;
                for (var i = h.childCount - 1; i >= 0; i--) stack.Push(h[i]);
            }
        }
    }

    public struct TimerState
    {
        public long start;
        public long now;
        public long deltaTime => now - start;
    }

    public interface IVisualElementScheduler
    {
        IVisualElementScheduledItem Execute(Action<TimerState> timerUpdateEvent);
        IVisualElementScheduledItem Execute(Action updateEvent);
    }

    public interface IVisualElementScheduledItem
    {
        VisualElement element { get; }
        bool isActive { get; }
        void Resume();
        void Pause();
        void ExecuteLater(long delayMs);
        IVisualElementScheduledItem StartingIn(long delayMs);
        IVisualElementScheduledItem Every(long intervalMs);
        IVisualElementScheduledItem Until(Func<bool> stopCondition);
    }

    // Scheduled items of all elements; UIDocument.Update runs Tick once a frame from the player loop.
    internal sealed class Scheduler : IVisualElementScheduler
    {
        private static readonly List<ScheduledItem> items = new();
        private static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        private readonly VisualElement owner;

        public Scheduler(VisualElement owner) { this.owner = owner; }
        internal static long Now => clock.ElapsedMilliseconds;

        public IVisualElementScheduledItem Execute(Action<TimerState> timerUpdateEvent) => Add(new ScheduledItem(owner, timerUpdateEvent));
        public IVisualElementScheduledItem Execute(Action updateEvent) => Add(new ScheduledItem(owner, _ => updateEvent()));

        private static ScheduledItem Add(ScheduledItem item)
        {
            item.Resume();
            return item;
        }

        internal static void Schedule(ScheduledItem item) { if (!items.Contains(item)) items.Add(item); }
        internal static void Unschedule(ScheduledItem item) => items.Remove(item);

        private static int lastFrame = -1;

        internal static void Tick(int frame)
        {
            if (frame == lastFrame) return;
            lastFrame = frame;
            var now = Now;
            foreach (var item in items.ToArray())
            {
                // Items of elements that are not in a panel wait until they are.
                if (item.element.panel == null || now < item.nextRun) continue;
                if (item.stop != null && item.stop()) { item.Pause(); continue; }
                // A callback that throws is logged, as the engine does, and its item still counts as run.
                try { item.callback(new TimerState { start = item.lastRun, now = now }); }
                catch (Exception e) { Debug.LogException(e); }
                item.lastRun = now;
                if (item.interval < 0) item.Pause();
                else item.nextRun = now + item.interval;
            }
        }
    }

    internal sealed class ScheduledItem : IVisualElementScheduledItem
    {
        internal readonly Action<TimerState> callback;
        internal long delay, interval = -1, nextRun, lastRun;
        internal Func<bool> stop;

        public ScheduledItem(VisualElement element, Action<TimerState> callback) { this.element = element; this.callback = callback; }
        public VisualElement element { get; }
        public bool isActive { get; private set; }

        public void Resume()
        {
            isActive = true;
            lastRun = Scheduler.Now;
            nextRun = lastRun + delay;
            Scheduler.Schedule(this);
        }

        public void Pause() { isActive = false; Scheduler.Unschedule(this); }
        public void ExecuteLater(long delayMs) { delay = delayMs; Resume(); }
        public IVisualElementScheduledItem StartingIn(long delayMs) { delay = delayMs; nextRun = Scheduler.Now + delayMs; return this; }
        public IVisualElementScheduledItem Every(long intervalMs) { interval = intervalMs; return this; }
        public IVisualElementScheduledItem Until(Func<bool> stopCondition) { stop = stopCondition; return this; }
    }
}
