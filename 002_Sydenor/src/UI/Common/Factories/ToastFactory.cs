/*
 * Builds toast notifications from a style and a text, with an optional action button and a hide
 * timeout that defaults to six seconds. Both shorter overloads go through the overload that takes
 * an explicit TimeSpan. That overload creates the notification, sets the text, loads the icon from
 * the style's resource path and colors the label and icon.
 */
using System;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Factories
{
    public static class ToastFactory
    {
        // The value is defined by PO for design related stuff.
        private static readonly TimeSpan DefaultHideTimeout = TimeSpan.FromSeconds(6);

        public static readonly TimeSpan InfiniteTimeout = TimeSpan.Zero;

        public static ToastNotification Create(ToastStyle style, string text)
        {
            return Create(style, text, DefaultHideTimeout);
        }

        // Alternative version of notification with an action button and an optional hide timeout.
        public static ToastNotification Create(ToastStyle style, string text, Action actionButtonAction, string actionButtonText, TimeSpan? hideTimeout = null)
        {
            // A null hideTimeout falls back to the six-second default, so a zero timeout has to be
            // passed explicitly, for example as InfiniteTimeout.
            var notification = Create(style, text, hideTimeout ?? DefaultHideTimeout);

            notification.SetNotificationAction(actionButtonAction, actionButtonText);
            return notification;
        }

        public static ToastNotification Create(ToastStyle style, string text, TimeSpan hideTimeout)
        {
            // The notification is created without a parent, unlike the list and date-picker
            // factories.
            ToastNotification notification = UIRect.Create<ToastNotification>();

            if (text != null)
            {
                notification.Text = text;
                notification.Label.TrimSize();
            }

            notification.Icon = Resources.Load<Sprite>(style.IconPath);

            if (notification.Label != null)
            {
                notification.Label.Color = style.TextColor;
            }

            // The icon color is set only when a sprite was found at IconPath, so a wrong path
            // leaves the image uncolored.
            if (notification.Icon != null)
            {
                notification.Image.Color = style.IconColor;
            }

            notification.HideTimeout = hideTimeout;

            return notification;
        }
    }
}
