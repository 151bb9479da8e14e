/*
 * Gives each optional button feature one accessor that looks its component up on the button's
 * GameObject and adds it on demand. With create false, an accessor becomes a pure query. The
 * extension components use it that way to update only features already present, as when hover
 * colors recolor an existing border, spinner or countdown.
 */
using System;

namespace Sydenor.UI.Common.Buttons
{
    /// <summary>
    /// Accessors for the button's optional components; each adds the component when it is missing,
    /// unless create is false (then null).
    /// </summary>
    public static class SimpleButtonExtensions
    {
        public static SimpleButtonBorder Border(this SimpleButton button, bool create = true)
        {
            var comp = button.GetComponent<SimpleButtonBorder>();
            // Unity's bool conversion treats a destroyed component as missing, which a plain null
            // check would not.
            if (!comp && create)
            {
                // Adding a border creates its image and sprite right away, with a transparent
                // color until Color or hover colors set it.
                comp = button.AddComponent<SimpleButtonBorder>();
            }

            return comp;
        }

        public static SimpleButtonHoverColors HoverColors(this SimpleButton button, bool create = true)
        {
            var comp = button.GetComponent<SimpleButtonHoverColors>();
            if (!comp && create)
            {
                // The added component's Awake sets the Button transition to None, so only its own
                // colors apply from then on.
                comp = button.AddComponent<SimpleButtonHoverColors>();
            }

            return comp;
        }

        public static SimpleButtonSpinner Spinner(this SimpleButton button, bool create = true)
        {
            var comp = button.GetComponent<SimpleButtonSpinner>();
            if (!comp && create)
            {
                comp = button.AddComponent<SimpleButtonSpinner>();
            }

            return comp;
        }

        public static SimpleButtonCountDown CountDown(this SimpleButton button, bool create = true)
        {
            var comp = button.GetComponent<SimpleButtonCountDown>();
            if (!comp && create)
            {
                comp = button.AddComponent<SimpleButtonCountDown>();
            }

            return comp;
        }

        public static MouseOverPointer MouseOver(this SimpleButton button, bool create = true)
        {
            var comp = button.GetComponent<MouseOverPointer>();
            if (!comp && create)
            {
                comp = button.AddComponent<MouseOverPointer>();
            }

            return comp;
        }

        /// <summary>
        /// Unlike the other accessors, this one also assigns the action on every call, replacing
        /// any earlier one.
        /// </summary>
        public static SimpleButtonHoldDownExtension HoldDownAction(this SimpleButton button, Action action, bool create = true)
        {
            var comp = button.GetComponent<SimpleButtonHoldDownExtension>();
            if (!comp && create)
            {
                comp = button.AddComponent<SimpleButtonHoldDownExtension>();
            }
            // Without create on a button lacking the component, comp is null and no action is set.
            if (comp)
            {
                comp.Action = action;
            }

            return comp;
        }

        public static SimpleButtonNotification Notification(this SimpleButton button, bool create = true)
        {
            var comp = button.GetComponent<SimpleButtonNotification>();
            if (!comp && create)
            {
                comp = button.AddComponent<SimpleButtonNotification>();
            }

            return comp;
        }

        public static SimpleButtonAnimatedImage AnimatedImage(this SimpleButton button, bool create = true)
        {
            var comp = button.GetComponent<SimpleButtonAnimatedImage>();
            if (!comp && create)
            {
                // The added component's Awake hides the button's icon, so the animation shows in
                // its place.
                comp = button.AddComponent<SimpleButtonAnimatedImage>();
            }

            return comp;
        }
    }
}
