/*
 * Shows a small red circular badge with a count, and hides it when the count is zero or negative.
 * Initialize builds the background and label once and starts hidden. SetNotificationCount toggles
 * visibility, writes the capped text and flags a relayout. LayoutChildren then centers the circle
 * in the 48x48 view and the label in the circle.
 */
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Views
{
	public class ButtonNotificationView : UIRect
	{
		private const int MaxNotificationsCount = 99;
		private const int NotificationViewSize = 48;
		private const int NotificationBackgroundSize = 32;

		private UIView notificationBackground;
		private UILabel notificationLabel;

		protected override void Initialize()
		{
			base.Initialize();
			Size = new Vector2(NotificationViewSize, NotificationViewSize);
			notificationBackground = Create<UIView>(transform);
			notificationBackground.name = "notificationBackground";
			notificationBackground.Size = new Vector2(NotificationBackgroundSize, NotificationBackgroundSize);
			// A radius of half the side (16 for a side of 32) turns the square background into a
			// circle.
			notificationBackground.SetCornerRadius(NotificationBackgroundSize / 2);
			notificationBackground.BackgroundColor = Colors.Design3.NonContextual.CrimsonRed.Default;

			notificationLabel = LabelFactory.Design3.Create(notificationBackground.transform, "notificationLabel", LabelStyles.Text20ExtraBold,
				Colors.Design3.Text.Default);
            notificationBackground.Active = false;
		}

		public void SetNotificationCount(int notificationCount = 0)
		{	
			if (notificationCount <= 0)
			{
				// Only the background is toggled, because the label is created as its child and
				// hides with it.
				notificationBackground.Active = false;
				return;
			}

			notificationBackground.Active = true;
			// Counts above 99 show as 99, so 150 becomes "99". The lower bound of 1 never acts,
			// because non-positive counts have already returned.
			notificationCount = Mathf.Clamp(notificationCount, 1, MaxNotificationsCount);
			notificationLabel.Text = notificationCount.ToString();

			NeedsLayoutChildren = true;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			notificationBackground.Size = new Vector2(NotificationBackgroundSize, NotificationBackgroundSize);
			notificationBackground.Center = Size / 2;

			notificationLabel.TrimSize();
			notificationLabel.Center = notificationBackground.Size / 2;
		}
	}
}
