// The player's stand-in for the devices and the display that are not here: a mouse, a keyboard and a screen. It reads commands,
// one a line, and plays each on the top screen of the app's stack, or on its open dialog (where an overlay screen such as a
// ride's tutorial leaves the screen below uncovered, on that one), as the devices would:
//   click NAME       the pointer pressed on the object (uGUI) or element (UI Toolkit) of that name, released a frame later
//                    (PARENT/NAME: inside the first of that name; NAME#N: the N-th of that name; PARENT/#N: the N-th inside)
//                    (else, where that text shows, on the nearest element there that takes clicks: a tile's title)
//                    (else a toast's; toast/NAME: the toasts' only); the pointer then rests there, as a mouse does (hover)
//   type NAME TEXT   the text field of that name focused, its text set, the edit ended
//   key KEY          one key pressed and released through the Input System keyboard (Enter/Return, Escape, Tab, Space,
//                    Backspace, Up/Down/Left/Right, A-Z, F1-F12)
//   pick FILE        the file dialog the app opened (SimpleFileBrowser, which draws nothing here) gets that file chosen
//   wait SECONDS     frames run for that long
//   show             the visible texts of the top screen and its dialog (under an overlay screen, of the screens below it too),
//                    and what can be clicked ([click]) or typed in ([type]); then the visible toasts' texts and buttons, then the debug
//                    bar's and the admin debug view's while the app shows them (the pointer reaches the bar first)
//   quit             the app quits
// After each command frames run until the app settles (nothing posted to the main thread for half a second) or five seconds
// pass, so that what the command started shows before the next one. Lines that are blank or start with # are skipped.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using PeldaRia.UI.Dialogs;
using Sydenor.UI;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.UIElements;

namespace Sydenor.Player
{
    public sealed class Commands
    {
        private const float Quiet = 0.5f, Bound = 5f;
        private static readonly Type[] ClickEvents =
            { typeof(ClickEvent), typeof(PointerDownEvent), typeof(PointerUpEvent), typeof(MouseDownEvent), typeof(MouseUpEvent), typeof(NavigationSubmitEvent) };

        private readonly ConcurrentQueue<string> lines = new();
        private readonly Mouse mouse = InputSystem.AddDevice<Mouse>();
        private readonly Keyboard keyboard = InputSystem.AddDevice<Keyboard>();
        private Action secondHalf;
        private object hovered;
        private float waitUntil, settleUntil, quietSince;
        private long work = -1;

        /// <summary>
        /// Commands from the script's lines, else from standard input as they come (none once it is closed).
        /// </summary>
        public Commands(IEnumerable<string> script)
        {
            if (script != null)
            {
                foreach (var line in script) lines.Enqueue(line);
                return;
            }
            new Thread(() =>
            {
                for (string line; (line = Console.In.ReadLine()) != null;) lines.Enqueue(line);
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Called inside each frame, where Unity handles input: plays the second half of a click or key press, else the next command once the last has settled.
        /// </summary>
        public void Step()
        {
            var now = Time.unscaledTime;
            var posted = UnityEngine.Player.MainThreadWork;
            if (posted != work)
            {
                // The first call comes with the app's first screen: the start settles as a command does.
                if (work < 0) settleUntil = now + Bound;
                work = posted;
                quietSince = now;
            }
            if (secondHalf != null)
            {
                var half = secondHalf;
                secondHalf = null;
                half();
                settleUntil = now + Bound;
                return;
            }
            if (now < waitUntil || now < settleUntil && now - quietSince < Quiet || !lines.TryDequeue(out var line)) return;
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return;
            Say("> " + line);
            quietSince = now;
            settleUntil = now + Bound;
            var parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            var arg = parts.Length > 1 ? parts[1] : null;
            switch (parts[0].ToLowerInvariant())
            {
                case "click" when arg != null: Click(parts.Length > 2 ? arg + " " + parts[2] : arg); break;
                case "type" when arg != null: Type(arg, parts.Length > 2 ? parts[2] : ""); break;
                case "key" when arg != null: Key(arg); break;
                case "wait" when float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds):
                    settleUntil = waitUntil = now + seconds;
                    break;
                case "pick" when arg != null: Pick(parts.Length > 2 ? arg + " " + parts[2] : arg); break;
                case "show": Show(); break;
                case "quit": Application.Quit(); break;
                default: Say($"unknown command \"{line}\" (click NAME, type NAME TEXT, key KEY, pick FILE, wait SECONDS, show, quit)"); break;
            }
        }

        internal static void Say(string text) => Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} PLAYER {text}");

        /// <summary>
        /// The top screen of the app's stack, with its open dialog if it has one: a UI Toolkit screen's modal dialog, or the
        /// dialogs view of a uGUI screen that holds a dialog. Clicks and typing reach the dialog alone while it is open.
        /// </summary>
        private static (IScreen screen, object root, object dialog) Top() => Layer(UIController.Instance ? UIController.Instance.ScreenStack?.TopScreen : null);

        /// <summary>
        /// What the user sees, top first: the top screen, and under an overlay screen (a ride's tutorial) the screens below it,
        /// down to the first that is no overlay. The pointer reaches a lower one where the ones above have nothing.
        /// </summary>
        private static List<(IScreen screen, object root, object dialog)> Layers()
        {
            var layers = new List<(IScreen, object, object)>();
            foreach (var screen in Enumerable.Reverse(UIController.Instance ? UIController.Instance.ScreenStack?.Screens ?? new List<IScreen>() : new List<IScreen>()))
            {
                layers.Add(Layer(screen));
                if (!screen.IsOverlayScreen) break;
            }
            return layers;
        }

        private static (IScreen screen, object root, object dialog) Layer(IScreen screen)
        {
            switch (screen)
            {
                case null: return default;
                case UitkScreen uitk: return (screen, uitk.RootVisualElement, uitk.CurrentDialog?.Root.parent);
            }
            GameObject dialog = null;
            foreach (Transform child in screen.transform)
            {
                if (child.gameObject.activeSelf && (child.GetComponent<Design3DialogsView>() is { IsDialogActive: true } ||
                                                    child.GetComponent<UIDialogsView>() && child.childCount > 0))
                    dialog = child.gameObject;
            }
            return (screen, screen.gameObject, dialog);
        }

        private void Click(string name)
        {
            switch (Find(name, false))
            {
                case GameObject go:
                    var corners = new Vector3[4];
                    (go.transform as RectTransform)?.GetWorldCorners(corners);
                    var data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, position = (corners[0] + corners[2]) / 2 };
                    if (hovered is GameObject left && left && left != go) Send<IPointerExitHandler>(left, h => h.OnPointerExit(data));
                    hovered = go;
                    InputState.Change(mouse.position, data.position);
                    Press(1);
                    Send<IPointerEnterHandler>(go, h => h.OnPointerEnter(data));
                    Send<IPointerDownHandler>(go, h => h.OnPointerDown(data));
                    secondHalf = () =>
                    {
                        Press(0);
                        if (!go) return;
                        Send<IPointerUpHandler>(go, h => h.OnPointerUp(data));
                        Send<IPointerClickHandler>(go, h => h.OnPointerClick(data));
                    };
                    break;
                case VisualElement ve:
                    // An element that takes no pointer events itself is covered by what it holds: the pointer lands on that (on the
                    // text where the click found one by its text).
                    ve = Covered(ve) ?? ve;
                    var at = textAt ?? ve.worldBound.center;
                    Hover(ve, at);
                    Press(1);
                    Dispatch(ve, PointerDownEvent.GetPooled(at, 0, 1), MouseDownEvent.GetPooled(at));
                    if (ve.focusable) ve.Focus();
                    secondHalf = () =>
                    {
                        Press(0);
                        Dispatch(ve, PointerUpEvent.GetPooled(at), MouseUpEvent.GetPooled(at), ClickEvent.GetPooled(at));
                    };
                    break;
            }
        }

        /// <summary>
        /// The pointer moves onto the element it clicks and rests there, as a mouse does: the Input System's pointer moves (the
        /// app's Point action: tooltips, the highlight hidden), the elements it leaves and enters hear it, the element a move.
        /// </summary>
        private void Hover(VisualElement ve, Vector2 at)
        {
            InputState.Change(mouse.position, new Vector2(at.x, Screen.height - at.y));
            var under = Ancestors(ve).Prepend(ve).ToList();
            var before = hovered is VisualElement last ? Ancestors(last).Prepend(last).ToList() : new List<VisualElement>();
            hovered = ve;
            foreach (var e in before.Except(under).Where(e => e.panel != null)) Dispatch(e, PointerLeaveEvent.GetPooled(at), MouseLeaveEvent.GetPooled(at));
            foreach (var e in Enumerable.Reverse(under.Except(before).ToList())) Dispatch(e, PointerEnterEvent.GetPooled(at), MouseEnterEvent.GetPooled(at));
            Dispatch(ve, PointerMoveEvent.GetPooled(at), MouseMoveEvent.GetPooled(at));
        }

        private void Type(string name, string text)
        {
            switch (Find(name, true))
            {
                case GameObject go:
                    var field = go.GetComponent<TMP_InputField>();
                    field.OnPointerClick(new PointerEventData(EventSystem.current));
                    field.text = text;
                    field.DeactivateInputField();
                    break;
                case TextField textField:
                    textField.Focus();
                    textField.value = text;
                    textField.Blur();
                    break;
                case IntegerField integerField when int.TryParse(text, out var number):
                    integerField.Focus();
                    integerField.value = number;
                    integerField.Blur();
                    break;
                case IntegerField:
                    Say($"\"{text}\" is not a whole number");
                    break;
            }
        }

        private void Key(string key)
        {
            var control = key.ToLowerInvariant() switch
            {
                "return" => "enter",
                "esc" => "escape",
                "up" or "down" or "left" or "right" => key + "Arrow",
                _ => key,
            };
            if (keyboard[control] is not ButtonControl button)
            {
                Say($"no key \"{key}\" on the keyboard");
                return;
            }
            InputState.Change(button, 1f);
            secondHalf = () => InputState.Change(button, 0f);
        }

        private static void Pick(string file)
        {
            // The dialog shown last is the open one (the plugin keeps it as its instance).
            var dialog = SimpleFileBrowser.FileBrowser.IsOpen
                ? typeof(SimpleFileBrowser.FileBrowser).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic)?.GetValue(null) as SimpleFileBrowser.FileBrowser
                : null;
            if (dialog == null) Say("no file dialog open");
            else if (!dialog.Submit(System.IO.Path.GetFullPath(file))) Say($"the file dialog does not take \"{file}\"");
        }

        private void Press(float value)
        {
            InputState.Change(mouse.press, value);
            InputState.Change(mouse.leftButton, value);
        }

        private static void Dispatch(VisualElement target, params EventBase[] events)
        {
            foreach (var e in events)
            {
                using (e)
                {
                    e.target = target;
                    target.SendEvent(e);
                }
            }
        }

        // Sends a pointer event as the event system does: to the nearest object, from this one up, that handles it.
        private static void Send<T>(GameObject go, Action<T> call) where T : class, IEventSystemHandler
        {
            for (var t = go.transform; t != null; t = t.parent)
            {
                var handlers = t.GetComponents<Component>().OfType<T>().Where(h => h is not Behaviour b || b.isActiveAndEnabled).ToList();
                if (handlers.Count == 0) continue;
                foreach (var h in handlers) call(h);
                return;
            }
        }

        // Where the text that a click found by its text shows: the pointer goes there (a summary's zone column), not to the middle
        // of what takes the click.
        private static Vector2? textAt;

        /// <summary>
        /// What the pointer can reach by that name on the top screen or its dialog: the first that can be clicked (or typed in).
        /// "PARENT/NAME" looks inside the first element (or object) named PARENT only, "NAME#N" takes the N-th of those that can
        /// be reached, for names that a screen repeats (tiles, list rows, the status bar's items); "PARENT/#N" takes the N-th that
        /// can be reached inside PARENT, whatever its name.
        /// </summary>
        private static object Find(string name, bool typing)
        {
            textAt = null;
            var (screen, _, dialog) = Top();
            // "toast/NAME" reaches the toasts alone (their CloseButton where the screen has one too).
            if (name.StartsWith("toast/")) return Toasts().Select(t => Reach(t, name[6..], typing)).FirstOrDefault(f => f != null) ?? Missing(screen, name, typing);
            object found = DebugBarRoot()?.Query<VisualElement>(name).ToList().FirstOrDefault(e => Displayed(e) && (typing ? Typable(e) : Clickable(e)));
            // An open dialog takes the clicks alone; else the top screen, then what an overlay leaves uncovered, then the toasts.
            foreach (var layer in dialog != null ? new List<(IScreen screen, object root, object dialog)> { Top() } : Layers())
            {
                found ??= Reach(layer.dialog ?? layer.root, name, typing);
            }
            return found ?? Toasts().Select(t => Reach(t, name, typing)).FirstOrDefault(f => f != null) ?? Missing(screen, name, typing);
        }

        private static object Missing(IScreen screen, string name, bool typing)
        {
            Say(screen == null ? "no screen yet" : $"no \"{name}\" to {(typing ? "type in" : "click")} on {screen.GetType().Name}");
            return null;
        }

        /// <summary>
        /// The toasts the app shows, on their own panel above every screen and dialog.
        /// </summary>
        private static List<VisualElement> Toasts() =>
            UIController.Instance ? UIController.Instance.ToastController.GetComponent<UIDocument>().rootVisualElement.Query(className: "toast").Where(Displayed).ToList() : new List<VisualElement>();

        private static object Reach(object root, string name, bool typing)
        {
            var path = name.Split('/');
            var last = path[^1].Split('#');
            var nth = last.Length > 1 && int.TryParse(last[1], out var n) ? n : 1;
            return root switch
            {
                GameObject go => path.SkipLast(1).Aggregate(go.transform, (t, p) => t?.GetComponentsInChildren<Transform>().FirstOrDefault(c => c.name == p))?
                    .GetComponentsInChildren<Transform>().Select(t => t.gameObject)
                    .Where(g => (g.name == last[0] || last[0] == "") && Reachable(g) && (typing ? g.GetComponent<TMP_InputField>() != null : Clickable(g))).Skip(nth - 1).FirstOrDefault(),
                // An element without a name (a button the app makes in code) is found by the text it shows.
                VisualElement ve when path.SkipLast(1).Aggregate(ve, (e, p) => e?.Q(p)) is { } scope => scope.Query<VisualElement>(last[0] == "" ? null : last[0]).ToList()
                    .Where(e => (e != scope || path.Length == 1) && Displayed(e) && (typing ? Typable(e) : Clickable(e) || Covered(e) != null)).Skip(nth - 1).FirstOrDefault()
                    ?? (typing ? null : ve.Query<TextElement>().ToList().FirstOrDefault(e => string.IsNullOrEmpty(e.name) && e.text == name && Displayed(e) && Clickable(e)))
                    // Else the pointer goes where that text shows (a tile's title): on the nearest element there that takes clicks.
                    ?? (typing ? null : ve.Query<TextElement>().Where(e => e.text == name && Displayed(e)).ToList()
                        .Select(e => (text: e, target: Enumerable.Repeat(e as VisualElement, 1).Concat(Ancestors(e)).FirstOrDefault(Clickable)))
                        .Where(t => t.target != null).Select(t => { textAt = t.text.worldBound.center; return t.target; }).FirstOrDefault()),
                _ => (object)null,
            };
        }

        private static IEnumerable<VisualElement> Ancestors(VisualElement e)
        {
            for (var p = e.hierarchy.parent; p != null; p = p.hierarchy.parent) yield return p;
        }
        /// <summary>
        /// The debug bar while the app shows it: an overlay above every screen and dialog, so the pointer reaches it first.
        /// </summary>
        private static VisualElement DebugBarRoot() =>
            GameObject.Find("DebugBar")?.GetComponent<UIDocument>()?.rootVisualElement is { childCount: > 0 } bar && Displayed(bar) ? bar : null;

        private static bool Reachable(GameObject go)
        {
            for (var t = go.transform; t != null; t = t.parent)
            {
                if (t.GetComponent<CanvasGroup>() is { } group && (!group.blocksRaycasts || group.alpha <= 0)) return false;
            }
            return go.activeInHierarchy;
        }

        private static bool Clickable(GameObject go) =>
            go.GetComponents<Component>().Any(c => c is IPointerClickHandler or IPointerDownHandler or IPointerUpHandler && (c is not Behaviour b || b.isActiveAndEnabled)
                                                   && (c is not UnityEngine.UI.Selectable s || s.IsInteractable()));

        private static bool Displayed(VisualElement e)
        {
            for (; e != null; e = e.hierarchy.parent)
            {
                if (e.style.display.value == DisplayStyle.None || e.style.visibility.value == Visibility.Hidden) return false;
            }
            return true;
        }

        private static bool Clickable(VisualElement e) => e.enabledInHierarchy && ClickEvents.Any(e.HasCallback);

        // What covers an element that takes no pointer events itself (a list slot, a list): the first element in it that does.
        private static VisualElement Covered(VisualElement e) => ClickEvents.SkipLast(1).Any(e.HasCallback) ? null
            : e.Query<VisualElement>().Where(c => c != e && Displayed(c) && c.enabledInHierarchy && ClickEvents.SkipLast(1).Any(c.HasCallback)).First();

        private static bool Typable(VisualElement e) => e.enabledInHierarchy && e is TextField or IntegerField;

        /// <summary>
        /// Prints the top screen and its dialog as the screen shows them: each visible text in quotes, each object or element that
        /// can be clicked as [click] NAME, each text field as [type] NAME, nested under what holds them. Outside an open dialog
        /// only texts are marked, since the dialog takes the clicks.
        /// </summary>
        private static void Show()
        {
            var layers = Layers();
            if (layers.Count == 0)
            {
                Say("no screen yet");
                return;
            }
            // Under an overlay the screens below show too; an open dialog on the top screen takes the clicks alone.
            var dialogOpen = layers[0].dialog != null;
            foreach (var (screen, root, dialog) in layers)
            {
                Say("show " + screen.GetType().Name);
                if (root is GameObject go) Show(go.transform, dialog, 1, !dialogOpen && dialog == null, null);
                else if (root is VisualElement ve) Show(ve, dialog, 1, !dialogOpen && dialog == null);
            }
            // Toasts sit on their own panel, over every screen; the pointer reaches their buttons.
            foreach (var toast in Toasts())
            {
                Say("show toast");
                Show(toast, null, 1, true);
            }
            if (DebugBarRoot() is { } bar)
            {
                Say("show DebugBar");
                Show(bar, null, 1, true);
            }
            // The developers' overlay (frame rate, graphics quality) above the screens, while its views show.
            if (UIController.Instance.transform.Find("AdminDebugView") is { } admin && admin.Cast<Transform>().Any(v => v.gameObject.activeSelf))
            {
                Say("show AdminDebugView");
                Show(admin, null, 1, false, null);
            }
        }

        // What a RectMask2D clips away to the side (a page view's other pages) is not shown: clip is the nearest mask's rect,
        // and an object wholly left or right of it is skipped with what it holds. Heights are not checked, since the
        // stand-in lays scroll contents out only roughly.
        private static void Show(Transform t, object dialog, int depth, bool reach, Rect? clip)
        {
            var group = t.GetComponent<CanvasGroup>();
            if (!t.gameObject.activeSelf || group != null && group.alpha <= 0) return;
            if (t is RectTransform rt)
            {
                var c = new Vector3[4];
                rt.GetWorldCorners(c);
                var r = new Rect(c[0].x, c[0].y, c[2].x - c[0].x, c[2].y - c[0].y);
                if (clip is { } m && !(r.xMin < m.xMax && r.xMax > m.xMin)) return;
                if (t.GetComponent<UnityEngine.UI.RectMask2D>() && r.width > 0 && r.height > 0) clip = r;
            }
            reach = (reach || ReferenceEquals(t.gameObject, dialog)) && (group == null || group.blocksRaycasts);
            var words = new List<string>();
            if (reach && t.GetComponent<TMP_InputField>() is { } field && field.IsInteractable()) words.Add("[type] " + t.name);
            else if (reach && Clickable(t.gameObject)) words.Add("[click] " + t.name);
            if (t.GetComponent<TMP_Text>() is { isActiveAndEnabled: true } text && !string.IsNullOrWhiteSpace(text.text)) words.Add(Quote(text.text));
            depth = Line(words, depth);
            foreach (Transform child in t) Show(child, dialog, depth, reach, clip);
        }

        private static void Show(VisualElement e, object dialog, int depth, bool reach)
        {
            if (e.style.display.value == DisplayStyle.None || e.style.visibility.value == Visibility.Hidden) return;
            reach |= ReferenceEquals(e, dialog);
            var words = new List<string>();
            var name = string.IsNullOrEmpty(e.name) ? "(" + e.GetType().Name + ")" : e.name;
            if (reach && Typable(e)) words.Add("[type] " + name);
            else if (reach && Clickable(e)) words.Add("[click] " + name);
            if (e is TextElement text && !string.IsNullOrWhiteSpace(text.text)) words.Add(Quote(text.text));
            else if (e is TextField field) words.Add(Quote(field.value ?? ""));
            depth = Line(words, depth);
            foreach (var child in e.hierarchy.Children()) Show(child, dialog, depth, reach);
        }

        private static int Line(List<string> words, int depth)
        {
            if (words.Count == 0) return depth;
            Say("show " + new string(' ', 2 * depth) + string.Join(" ", words));
            return depth + 1;
        }

        private static string Quote(string text) => "\"" + text.Replace("\r", "").Replace("\n", " ") + "\"";
    }
}
