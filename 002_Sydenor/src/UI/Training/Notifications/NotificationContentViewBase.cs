/*
 * Base class for a notification body. TrainingNotificationView calls Set with the data, then
 * SetPreferredSizes to size the labels, then GetParentPreferredSize to get the size its own rect
 * takes. Subclasses share the inset and width limits below.
 */
using PeldaRia.UI;
using Sydenor.UI.Common;
using UnityEngine;
using Consts = Sydenor.UI.Common.Consts;

namespace Sydenor.UI.Training.Notifications
{
    public abstract class NotificationContentViewBase : UIView
    {
        protected static readonly Color DefaultTitleColor = Consts.Colors.Workouts.Jonquil;
        protected static readonly Color DefaultBackgroundColor = Consts.Colors.Workouts.Surface;

        public const float DefaultMaxWidth = 640;

        public virtual float MinHeight { get; protected set; } = 83;

        public virtual float MaxWidth { get; set; } = DefaultMaxWidth;

        protected NotificationContentViewBase()
        {
        }

        public abstract void Set(INotificationData data);

        public abstract void SetPreferredSizes();

        public abstract Vector2 GetParentPreferredSize();

        protected virtual float Inset => 16;

        protected virtual float MaxImageSize => MinHeight - 2 * Inset;

        /// <summary>
        /// With the defaults, MaxImageSize is 83 - 2*16 = 51, so this is 640 - 51 - 4*16 = 525.
        /// </summary>
        protected virtual float MaxTextWidth => MaxWidth - MaxImageSize - 4 * Inset;

        protected void SetPreferredSize(UILabel label, float maxTextWidth = 0f)
        {
            // Zero means no width was given and picks MaxTextWidth. A label with empty text is
            // given height 0 so it takes no room; a wider label is trimmed to the limit.
            if (maxTextWidth == 0)
            {
                maxTextWidth = MaxTextWidth;
            }
            label.TrimSize();

            if (string.IsNullOrEmpty(label.Text))
            {
                label.Height = 0;
                return;
            }

            if (label.Width > maxTextWidth)
            {
                label.TrimSize(maxTextWidth);
            }
        }
    }
}
