/*
 * A single tooltip view shared by many buttons. Each registered button gets a Handler that
 * subscribes to its hover-state changes and calls back here to show its text above the button or
 * to hide. Register adds a button, updates its text, or removes it when the text is null or empty.
 * Updating the text of the button currently shown re-measures and re-centres the tooltip in place.
 * Positions come from the button's rect in this view's parent; if the button can't be located
 * there, Show does not activate the tooltip.
 */
using System;
using System.Collections.Generic;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using PeldaRia.UI.Util;
using PeldaRia.Utils;
using UnityEngine;

namespace Sydenor.UI.Route.Content.Widgets
{
    public class DetailButtonTooltip : UIView
    {
        private const float DefaultHeight = 44f;
        private const float HorzizontalPadding = 16f;

        private UILabel label;
        /// <summary>
        /// One handler per button. The handler owns the hover subscription, so each removal calls
        /// TearDown before the entry is dropped.
        /// </summary>
        private readonly Dictionary<SimpleButton, Handler> buttonTooltips = new Dictionary<SimpleButton, Handler>();
        /// <summary>
        /// The button the tooltip was last shown for, or null after Hide.
        /// </summary>
        private SimpleButton currentTarget;

        public void Register(SimpleButton button, string tooltipText)
        {
            // Empty text acts as unregister. A button that is not registered is simply ignored
            // here.
            if (string.IsNullOrEmpty(tooltipText))
            {
                if (buttonTooltips.ContainsKey(button))
                {
                    buttonTooltips[button].TearDown();
                    buttonTooltips.Remove(button);
                }

                return;
            }

            if (buttonTooltips.ContainsKey(button))
            {
                buttonTooltips[button].TooltipText = tooltipText;
                // Layout is redone only when this button's tooltip is visible. Otherwise, the new
                // text is used on the next hover.
                if (Active && currentTarget == button)
                {
                    label.Text = tooltipText;
                    label.TrimWidth();
                    Width = label.Width + HorzizontalPadding + HorzizontalPadding;
                    // Only the horizontal position is refreshed; the vertical position set by Show
                    // is kept.
                    if (currentTarget.TryGetPositionInParent(ParentRect, out var rect))
                    {
                        CenterX = rect.x + currentTarget.Width / 2f;
                    }
                    NeedsLayoutChildren = true;
                    LayoutChildrenIfNeeded();
                }
                return;
            }

            // Show receives the button captured here. Hide takes no button, so any hover-out hides
            // the tooltip.
            buttonTooltips.Add(button, new Handler(button, tooltipText)
            {
                ShowTooltip = tt =>
                {
                    Show(button, tt);
                },
                HideTooltip = Hide,
            });
        }

        protected override void Initialize()
        {
            base.Initialize();

            label = LabelFactory.Design3.Create(transform, "label", LabelStyles.Text24Bold);
            label.Text = "---";
            BackgroundColor = Colors.Design3.Button.Secondary.Background.Hover;
            Height = DefaultHeight;
            // Starts hidden. The "---" placeholder is replaced on the first Show.
            Hide();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            buttonTooltips.ForEach(x => { x.Value.TearDown(); });
            buttonTooltips.Clear();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            label.Center = Size / 2f;
        }

        private void Show(SimpleButton button, string tooltipText)
        {
            // On mobile the tooltip never appears, although the hover handlers stay subscribed.
            if (Platform.IsMobile) return;
            // Ignores buttons that are no longer registered.
            if (!buttonTooltips.TryGetValue(button, out var _))
            {
                return;
            }

            currentTarget = button;
            label.Text = tooltipText;
            label.TrimWidth();
            // Width is the label plus 16 on each side. For example, a 100-wide label gives 132.
            Width = label.Width + HorzizontalPadding + HorzizontalPadding;
            if (!currentTarget.TryGetPositionInParent(ParentRect, out var rect))
            {
                return;
            }

            // Bottom is set 8 units before rect.y, and the tooltip is centred on the button's
            // horizontal midpoint.
            Bottom = rect.y - 8f;
            CenterX = rect.x + currentTarget.Width / 2f;
            Active = true;
            NeedsLayoutChildren = true;
            LayoutChildrenIfNeeded();
        }

        private void Hide()
        {
            // Clearing the target stops Register from repositioning the hidden tooltip.
            currentTarget = null;
            Active = false;
        }

        private class Handler
        {
            public Handler(SimpleButton button, string tooltipText)
            {
                Button = button;
                TooltipText = tooltipText;
                // Subscribes at construction. TearDown must be called to unsubscribe.
                button.HoverColors().OnHoverStateChanged += OnHover;
            }

            public void TearDown()
            {
                // Unsubscribes, then clears the callbacks, so a hover event that arrives after
                // teardown invokes nothing.
                Button.HoverColors(false)!.OnHoverStateChanged -= OnHover;
                Button = null;
                ShowTooltip = null;
                HideTooltip = null;
            }

            public SimpleButton Button { get; set; }
            public string TooltipText { get; set; }

            public Action<string> ShowTooltip { get; set; }
            public Action HideTooltip { get; set; }

            public void OnHover(bool hover)
            {
                if (hover)
                {
                    ShowTooltip?.Invoke(TooltipText);
                }
                else
                {
                    HideTooltip?.Invoke();
                }
            }
        }
    }
}
