/*
 * Hosts one UI Toolkit screen on a GameObject and layers modal dialogs, dropdowns and tooltips
 * over its root element. Awake builds the controller, the UIDocument with its own PanelSettings,
 * and the navigation. OnEnable then loads the views, translates bound text, hooks up tooltips and
 * scroll views, and sets up navigation. When a screen is on top, keyboard or pad navigation goes
 * to the open dialog first, then the open dropdown, then the screen itself. Left and right padding
 * for display cutouts is reapplied on every scheduler tick.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.Translation;
using Sydenor.Backend.User;
using Sydenor.UI.Common;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Analytics;
using Sydenor.UI.UIToolkit.Common.Dialogs;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Dropdown;
using Sydenor.UI.UIToolkit.Common.Elements.Scrollers;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.Analytics;
using PeldaRia.Analytics.Common;
using PeldaRia.Analytics.Model;
using PeldaRia.Logging;
using PeldaRia.UI.Util;
using PeldaRia.Utils.Units;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit
{
    public class UitkScreen : MonoBehaviour, IScreen, IHandle<SelectedLanguageChangedMessage>
    {
        protected static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        [Serializable]
        public struct TooltipItem
        {
            public string Name;
            public VisualTreeAsset Asset;
        }
        
        private const string DialogBackgroundUssClassName = "dialog-background";
        /// <summary>
        /// Maps each enabled screen to the panel its root is attached to, so GetScreen can find the
        /// screen from a panel. Entries are written in OnEnable and removed in OnDestroy.
        /// </summary>
        private static readonly Dictionary<UitkScreen, IPanel> Panels = new Dictionary<UitkScreen, IPanel>();
        
        public virtual string AnalyticName => GetType().Name;

        public IAddressableViewAnalyticsData ScreenAnalytics { get; protected set; }

        public UitkScreenController BaseController { get; private set; }

        public VisualElement RootVisualElement => root;

        public bool IsOverlayScreen { get; set; }

        private List<VisualElement> elementsWithTooltip;
        
        public bool Active
        {
            get => root.GetDisplay();
            set => root.SetDisplay(value);
        }

        public bool KeepActive { get; set; }

        public bool IsOnTop => this == Screens.TopScreen;

        public UitkDialog CurrentDialog => modalDialog;

        /// <summary>
        /// Created on first access and added to root. OnTooltipHide checks the field rather than
        /// this property, so hiding never creates a tooltip.
        /// </summary>
        public Tooltip Tooltip
        {
            get
            {
                if (tooltipElement == null)
                {
                    tooltipElement = new Tooltip();
                    root.Add(tooltipElement);
                }

                return tooltipElement;
            }
        }

        /// <summary>
        /// Reverse lookup by value; when no screen matches, the default pair gives a null key.
        /// </summary>
        public static UitkScreen GetScreen(IPanel panel) => Panels.FirstOrDefault(x => x.Value == panel).Key;

        protected UIDocument document;
        protected VisualElement root;
        private VisualElement backgroundElement;
        protected UitkNavigation navigation;

        [SerializeField] protected VisualTreeAsset screenAsset;
        [SerializeField] protected TooltipItem[] tooltipAssets;

        private Tooltip tooltipElement;
        private UitkDialog modalDialog;
        private IDropdown dropDown;

        protected IAnalyticEventManager analyticEventManager;
        protected IEventAggregator messenger;
        
        public PanelSettings Panel => document.panelSettings;
        public UnitSystem UnitSystem { get; private set; }

        protected virtual bool ApplySafeLeftOffset => false;
        protected virtual bool ApplySafeRightOffset => false;

        protected virtual void Awake()
        {
            // The controller is created before anything else, so its own Awake can find this
            // screen through GetComponent.
            BaseController = CreateController();
            analyticEventManager = IoC.Get<IAnalyticEventManager>();
            messenger = IoC.Get<IEventAggregator>();
            messenger?.SubscribeBeginOnUIThread(this);

            // Each screen gets its own copy of the manager's PanelSettings, named after the asset,
            // so screens do not share one panel. OnDestroy unregisters this copy from the manager.
            if (screenAsset != null)
            {
                document = gameObject.AddComponent<UIDocument>();
                var instance = Instantiate(UitkScreensManager.Instance.PanelSettings);
                instance.name = screenAsset.name + "-PanelSettings";
                UitkScreensManager.Instance.RegisterScreenPanel(instance);
                document.panelSettings = instance;
                document.visualTreeAsset = screenAsset;
            }

            navigation = new UitkNavigation(document.rootVisualElement);
            navigation.OnCancelPressed += OnEscape;
            navigation.Highlight.OnFocusChanged += OnFocusedElementChanged;

            Initialize();
        }

        protected void Initialize()
        {
            ScreenAnalytics = new BasicAddressableViewAnalyticsData(AnalyticName, AnalyticsComponentType.Screen);
            // Layer 5 is Unity's built-in UI layer.
            gameObject.layer = 5;
            UnitSystem = IoC.Get<IUserProfileManager>().GetUser().UnitSystem;
        }

        protected virtual UitkScreenController CreateController() => gameObject.AddComponent<UitkScreenController>();

        protected virtual void OnEnable()
        {
            // LoadViews must run first, because every later step reads root.
            LoadViews();
            Panels[this] = root.panel;
            
            this.AutomaticTranslation();
            AutomaticTooltipHookup(root);
            ScrollViewHookup();
            
            // Navigation is cleared and rebuilt on each enable, so targets from an earlier enable
            // do not linger before SetUpNavigation adds the current ones.
            navigation.Clear();
            navigation.UpdateScreenRoot(root);
            SetUpNavigation(navigation);
            navigation.SetUp(null);
            navigation.RefreshOrFocusDefault();
            
            ApplySafeOffset();
            // A delay of 0 runs ApplySafeOffset on every scheduler tick, so padding follows cutout
            // changes such as device rotation.
            root.schedule.Execute(ApplySafeOffset).Every(0);
        }

        protected virtual void Update()
        {
            
        }

        protected void OnDestroy()
        {
            messenger?.Unsubscribe(this);
            Panels.Remove(this);
            navigation.TearDown();
            UitkScreensManager.Instance.UnregisterScreenPanel(document.panelSettings);
        }

        public virtual void Close()
        {
            // Unity's overloaded equality makes a destroyed component compare equal to null, so
            // Close does nothing after destruction.
            if (this == null)
                return;
            navigation.Hide();
            gameObject.GetComponent<UitkScreenController>()?.OnClose();
            UIController.Instance.ScreenStack.Remove(this, true);
        }

        protected virtual void LoadViews()
        {
            // With no document, root keeps whatever value a subclass assigned before calling this
            // base method.
            if (document != null)
            {
                root = document.rootVisualElement;
            }

            backgroundElement = root.AssertQ("ScreenBackground");
        }
        
        protected virtual void SetUpNavigation(UitkNavigation navigation)
        {
        }

        /// <summary>
        /// DNG navigation is based on the last enabled gameobject (etc.). To prioritize the current screen's navigation,
        /// need to wait until the end of the frame AND then the end frame again, so that all other screens try to
        /// SetNavigationActive, but we always win.
        /// </summary>
        public void SetNavigationActive() => StartCoroutine(SetNavigationActiveDelayed());
        private IEnumerator SetNavigationActiveDelayed()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            // The screen may have been destroyed or covered during the two frames of waiting, and
            // then it must not take over navigation.
            if (this == null || !IsOnTop)
                yield break;

            if (modalDialog != null)
            {
                UitkNavigation.ActiveNavigation = modalDialog.Navigation;
                modalDialog.Navigation.FocusDefault();
            }
            else if (dropDown != null)
            {
                UitkNavigation.ActiveNavigation = dropDown.Navigation;
                dropDown.Navigation.FocusDefault();
            }
            else
            {
                UitkNavigation.ActiveNavigation = navigation;
            }
        }

        /// <summary>
        /// Repeats the setup steps of OnEnable without reloading views, so elements added to root
        /// after enabling get navigation, translation, tooltips and scrolling.
        /// </summary>
        public void ReScan()
        {
            navigation.Clear();
            SetUpNavigation(navigation);
            navigation.SetUp(null);
            navigation.RefreshOrFocusDefault();
            
            this.AutomaticTranslation();
            AutomaticTooltipHookup(root);
            ScrollViewHookup();
        }

        /// <summary>
        /// Focus goes to the navigation that currently owns input, with the same dialog, dropdown,
        /// screen priority as SetNavigationActiveDelayed.
        /// </summary>
        public void Focus(VisualElement target)
        {
            if (modalDialog != null)
            {
                modalDialog.Navigation.Focus(target, false);
            }
            else if (dropDown != null)
            {
                dropDown.Navigation.Focus(target, false);
            }
            else
            {
                navigation.Focus(target, false);
            }
        }

        public virtual void OnEscape()
        {
        }

        /// <summary>
        /// Only one dialog can be open. Showing the same dialog again does nothing. A different
        /// dialog replaces the old one, and any open dropdown is closed so it cannot hold
        /// navigation under the dialog.
        /// </summary>
        public void ShowDialog(UitkDialog dialog, bool showCloseButton = true)
        {
            if (modalDialog != null)
            {
                if (dialog == modalDialog)
                    return;
                
                Log.Warn("Modal dialog {old} was not properly closed, but replaced with {new}", modalDialog.GetType().Name, dialog.GetType().Name);
                HideDialog(modalDialog);
            }
            
            if (dropDown != null)
            {
                Log.Info("Dropdown {dropdown} was automatically closed by {dialog}", dropDown.Element.name, dialog.GetType().Name);
                HideDropdown();
            }

            // The dialog closes itself through this action, which goes through HideDialog and so
            // does nothing once the dialog is no longer current.
            dialog.CloseActionInternal = () => HideDialog(dialog);
            LoadDialogBackground(showCloseButton, dialog.OnClose, dialog.Style, dialog.Root);
            dialog.ReScan();
            modalDialog = dialog;
            if (IsOnTop)
                SetNavigationActive();
        }

        /// <summary>
        /// Only the "Background" element of the template is added to root; the dialog content
        /// becomes its child. HideDialog later removes that element through dialog.Root.parent.
        /// </summary>
        private void LoadDialogBackground(bool showCloseButton, Action onClose, UitkDialog.PlacementStyle? style, VisualElement content)
        {
            var backgroundDialog = UitkScreensManager.ModalBackgroundAsset.Instantiate();
            
            var bg = backgroundDialog.Q<VisualElement>("Background");
            bg.AddToClassList("disallow-hierarchy-discovery");
            // Translation and tooltip scans skip any element that carries this class.
            bg.AddToClassList(DialogBackgroundUssClassName);
            
            // Each placement setting is optional, and only the ones that are set override the
            // template's style.
            if (style != null)
            {
                if (style.Value.Alignment != null)
                    bg.style.justifyContent = style.Value.Alignment.Value;
                if (style.Value.OverlayColor != null)
                    bg.style.backgroundColor = style.Value.OverlayColor.Value;
                if (style.Value.VerticalPadding != null)
                    bg.style.paddingTop = bg.style.paddingBottom = style.Value.VerticalPadding.Value;
            }

            var closeButton = backgroundDialog.AssertQ<Button>("CloseButton");
            // The dialog's own onClose runs before the dialog is removed.
            closeButton.clicked += () =>
            {
                onClose();
                HideCurrentDialog();
            };
            closeButton.SetDisplay(showCloseButton);

            root.Add(bg);
            bg.Add(content);
            // Brought to front after the content is added, so the close button is drawn above the
            // dialog content.
            closeButton.BringToFront();
        }

        public void ShowDropdown(IDropdown dropdown, Action onClose)
        {
            if (dropdown == null)
                return;
            
            if (dropDown != null)
                HideDropdown();

            // The background fills the whole root, so a click anywhere outside the dropdown
            // reaches it and closes the dropdown. HideDropdown removes it again by taking the
            // dropdown element's parent.
            var background = new VisualElement { name = "DropdownBackground" };
            background.AddToClassList("disallow-hierarchy-discovery");
            background.style.position = Position.Absolute;
            background.style.left = background.style.right = background.style.bottom = background.style.top = 0;
            background.Clicked(() => HideDropdown());

            root.Add(background);
            background.Add(dropdown.Element);
            dropdown.OnCloseAction = onClose;
            dropdown.CloseDropdown = HideDropdown;
            
            dropdown.ReScan();
            dropdown.RefreshPlacement();
            dropDown = dropdown;
            if (IsOnTop)
                SetNavigationActive();
            
            Common.Analytics.AnalyticsExtensions.Fire($"{AnalyticName}/show-dropdown", $"dropdown-name/{dropDown.Element.name}");
        }

        public void HideDropdown()
        {
            // Null-safe, so calling this with no dropdown open only triggers the navigation
            // refresh.
            var dropdownBackground = dropDown?.Element?.parent;
            if (dropdownBackground != null)
                root.Remove(dropdownBackground);
            dropDown?.OnCloseAction?.Invoke();
            dropDown = null;
            if (IsOnTop)
                SetNavigationActive();
        }

        public void HideCurrentDialog()
        {
            HideDialog(CurrentDialog);
        }

        /// <summary>
        /// Ignores null and any dialog that is no longer current, so closing twice is harmless.
        /// </summary>
        public void HideDialog(UitkDialog dialog)
        {
            if (dialog == null || dialog != modalDialog)
                return;
            
            root.Remove(dialog.Root.parent);
            // The field is cleared before the result is delivered, so a ShowDialog started while
            // the result is handled does not see this dialog as still open.
            modalDialog = null;
            dialog.Lifetime.TrySetResult(dialog.DialogResult);
            if (IsOnTop)
                SetNavigationActive();
        }

        protected void AutomaticTranslation() => AutomaticTranslation(root);

        /// <summary>
        /// Labels and Buttons with a bindingPath use it as the translation key. Buttons with the
        /// uppercase class, or with any of the four style classes, get upper-cased text.
        /// </summary>
        public static void AutomaticTranslation(VisualElement rootElement)
        {
            rootElement.Query<Label>().Where(x => !string.IsNullOrEmpty(x.bindingPath) && !x.ClassListContains(DialogBackgroundUssClassName)).ForEach(x =>
            {
                var uppercase = x.ClassListContains("uppercase");
                var text = I18n.Get(x.bindingPath);
                x.text = uppercase ? text.ToUpper() : text;
            });
            rootElement.Query<Button>().Where(x => !string.IsNullOrEmpty(x.bindingPath) && !x.ClassListContains(DialogBackgroundUssClassName)).ForEach(x =>
            {
                var uppercase = x.ClassListContains("uppercase") || x.ClassListContains("highlight") || x.ClassListContains("default")  || x.ClassListContains("alternative")  || x.ClassListContains("danger") ;
                var text = I18n.Get(x.bindingPath);
                x.text = uppercase ? text.ToUpper() : text;
            });
        }

        private void AutomaticTooltipHookup(VisualElement rootElement)
        {
            var elementsWithTooltip = rootElement.Query().Where(x => !string.IsNullOrEmpty(x.tooltip) && !x.ClassListContains(DialogBackgroundUssClassName)).ToList();
            TooltipSetup(elementsWithTooltip);
        }

        private void TooltipSetup(List<VisualElement> tooltipElements)
        {
            elementsWithTooltip = tooltipElements;
            
            void OnAttachToPanelEventInternal(AttachToPanelEvent a)
            {
                InputController.Instance.PointMove += TooltipCheck;
            }

            void OnDetachFromPanelEventInternal(DetachFromPanelEvent a)
            {
                InputController.Instance.PointMove -= TooltipCheck;
            }

            // Removing the handler first keeps repeated setups from subscribing TooltipCheck to
            // PointMove twice. Removing a handler that is not subscribed has no effect.
            OnDetachFromPanelEventInternal(null);

            root.RegisterCallback<AttachToPanelEvent>(OnAttachToPanelEventInternal);
            root.RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanelEventInternal);
            // If root is already attached, the attach event has passed, so the subscription is
            // made directly.
            if (root.panel != null)
                OnAttachToPanelEventInternal(null);
        }

        /// <summary>
        /// Runs on each pointer move. Nothing is shown while the screen is covered or a dialog is
        /// open.
        /// </summary>
        private void TooltipCheck()
        {
            if (!IsOnTop || CurrentDialog != null || elementsWithTooltip == null || elementsWithTooltip.Count == 0 || root?.panel == null)
                return;

            var point = root.panel.GetRootPointerPosition();
            foreach (var element in elementsWithTooltip)
            {
                if (element == null)
                    continue;

                var rect = element.layout;
                // layout is in the parent's coordinate space, so the pointer is converted from
                // root into element.parent before the test. The first element hit wins; if none is
                // hit, the tooltip is hidden.
                var coords = root.ChangeCoordinatesTo(element.parent, point);
                if (rect.Contains(coords))
                {
                    OnTooltipShow(element.tooltip, element);
                    return;
                }
            }
            OnTooltipHide();
        }

        private void OnFocusedElementChanged(NavigationHighlightRect.SelectionEvent evt)
        {
            // Hides when the highlight is lost or moves to a different element, then shows the new
            // target's tooltip if it has one.
            if (!evt.IsHighlighted || evt.PreviousTarget != null && evt.Target != evt.PreviousTarget)
                OnTooltipHide();

            if (evt.IsHighlighted && evt.Target != null)
                OnTooltipShow(evt.Target.tooltip, evt.Target);
        }

        private void OnTooltipShow(string key, VisualElement target)
        {
            if (string.IsNullOrEmpty(key) || target == null)
                return;
            
            // Skipping an unchanged target keeps pointer moves over the same element from
            // rebuilding the content.
            if (Tooltip.Target == target)
                return;

            var content = GetTooltipContent(key, target);
            if (content == null)
                return;
            
            Tooltip.SetContent(content);
            Tooltip.Target = target;
        }

        /// <summary>
        /// Clears the target first so OnTooltipShow does not skip it, which rebuilds the content,
        /// for example after the element's tooltip key has changed.
        /// </summary>
        public void TooltipRefresh(VisualElement target)
        {
            if (target != null && Tooltip.Target == target)
            {
                Tooltip.Target = null;
                OnTooltipShow(target.tooltip, target);
            }
        }
        
        private void OnTooltipHide()
        {
            if (tooltipElement != null)
                Tooltip.Target = null;
        }

        /// <summary>
        /// Keys starting with "simple" are built from the default template. Any other key names an
        /// entry in tooltipAssets, and an unknown key gives null, so no tooltip is shown.
        /// </summary>
        protected virtual VisualElement GetTooltipContent(string key, VisualElement target)
        {
            if (key.StartsWith("simple"))
            {
                return GetSimpleTooltipContent(key, target);
            }
            
            var asset = GetTooltipAsset(key);
            if (asset == null)
                return null;
            return asset.CloneTree();
        }

        /// <summary>
        /// Parses "simple/title/text", trimming each part. A part starting with "!" is literal
        /// text, and any other part is a translation key. For example, "simple / !Speed /
        /// tips.speed" gives the title "Speed" and the translation of "tips.speed" as the body.
        /// With only two parts, the body label is hidden.
        /// </summary>
        protected VisualElement GetSimpleTooltipContent(string key, VisualElement target)
        {
            var split = key.Split('/').Select(x => x.Trim()).ToArray();

            string GetText(string d)
            {
                if (string.IsNullOrWhiteSpace(d))
                    return null;
                return d.StartsWith("!") ? d.Substring(1) : I18n.Get(d);
            }

            if (split.Length < 2)
            {
                Log.Warn("Simple tooltip definition is missing localazy keys for title/text, on element {TargetPath}", target.PrintPath());
                return null;
            }

            var tooltip = UitkScreensManager.DefaultTooltip.CloneTree();
            var title = tooltip.AssertQ<Label>("Title");
            var text = tooltip.AssertQ<Label>("Text");
            title.text = GetText(split[1]);
            var txt = GetText(split.Length >= 3 ? split[2] : null);
            text.text = txt;
            text.SetDisplay(txt != null);
            
            return tooltip;
        }

        public VisualTreeAsset GetTooltipAsset(string name)
        {
            // FirstOrDefault on the struct array returns a default TooltipItem when nothing
            // matches, so the result is a null Asset rather than an exception.
            return tooltipAssets.FirstOrDefault(x => x.Name == name).Asset;
        }
        
        public void ScrollViewHookup()
        {
            if (Platform.IsDesktop)
            {
                root.Query<ScrollView>().ForEach(x =>
                {
                    x.AddManipulator(new MouseScrollManipulator());
                });
            }
        }

        /// <summary>
        /// Texts are re-read from I18n when the language changes, using the same bindingPath keys.
        /// </summary>
        void IHandle<SelectedLanguageChangedMessage>.Handle(SelectedLanguageChangedMessage message)
        {
            this.AutomaticTranslation();
        }

        /// <summary>
        /// Padding is a percentage of width. For example, a relative offset of 0.05 becomes 5%. It
        /// is only written when it differs from the current value by more than 0.001, so the
        /// per-tick call does not restyle every frame. An unset padding counts as 0, and sides that
        /// are disabled or have no cutout are reset to unset.
        /// </summary>
        protected virtual void ApplySafeOffset()
        {
            if (!Active)
                return;
            
            if (ApplySafeLeftOffset && SafeAreaHelper.IsCutoutOnTheLeft)
            {
                var newLeftOffsetPercent = SafeAreaHelper.GetRelativeLeftOffset() * 100;
                var currentLeftOffsetSpace = backgroundElement.style.paddingLeft == StyleKeyword.Null ? 0 : backgroundElement.style.paddingLeft.value.value;
                var shouldUpdateLeftOffset = Mathf.Abs(currentLeftOffsetSpace - newLeftOffsetPercent) > 0.001f;
                if (shouldUpdateLeftOffset)
                {
                    backgroundElement.style.paddingLeft = new Length(newLeftOffsetPercent, LengthUnit.Percent);
                }
            }
            else
            {
                backgroundElement.style.paddingLeft = StyleKeyword.Null;
            }

            if (ApplySafeRightOffset && SafeAreaHelper.IsCutoutOnTheRight)
            {
                var newRightOffsetPercent = SafeAreaHelper.GetRelativeRightOffset() * 100;
                var currentRightOffsetSpace = backgroundElement.style.paddingRight == StyleKeyword.Null ? 0 : backgroundElement.style.paddingRight.value.value;
                var shouldUpdateRightOffset = Mathf.Abs(currentRightOffsetSpace - newRightOffsetPercent) > 0.001f;
                if (shouldUpdateRightOffset)
                {
                    backgroundElement.style.paddingRight = new Length(newRightOffsetPercent, LengthUnit.Percent);
                }
            }
            else
            {
                backgroundElement.style.paddingRight = StyleKeyword.Null;
            }
        }
    }
}
