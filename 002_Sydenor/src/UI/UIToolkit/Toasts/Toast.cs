/*
 * Builds one on-screen notice from a cloned template, taking its text colour, icon, tint and
 * timeout from a ToastStyle, with Info used when no style is given. Showing, hiding and lookups
 * all pass through the single ToastController reached via UIController.Instance. That controller
 * tracks toasts both by instance and by the string Id, which starts out as the message text. Extra
 * action buttons can be appended after construction.
 */
using System;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.UIToolkit.Common.Dialogs;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.UI.Util;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Toasts {
	public class Toast : UitkTemplateScript {
		public static readonly TimeSpan DefaultHideTimeout = TimeSpan.FromSeconds(6);
		/// <summary>
		/// A null value defers to DefaultHideTimeout when the controller schedules removal. A zero
		/// or negative value keeps the toast up until it is hidden.
		/// </summary>
		public TimeSpan? Timeout;

		private readonly Button closeButton;

		public string Id { get; set; }

		public bool CloseButton {
			get => closeButton.GetDisplay();
			// On tvOS the close button stays hidden even when it is set to true.
			set => closeButton.SetDisplay(value && !Platform.IsTvOs);
		}

		public bool Shown => UIController.Instance.ToastController.IsShown(this);

		public Toast(string text, ToastStyle style = null) : base(UitkScreensManager.Toast.CloneTree()) {
			var toastStyle = style ?? ToastStyle.Info;

			Timeout = toastStyle.Timeout;
			Root.AddToClassList("toast");

			var label = Root.AssertQ<Label>("Message");
			label.style.color = toastStyle.TextColor;
			label.text = text;

			// Because the Id starts as the text, two toasts with the same message count as
			// duplicates unless Id is changed.
			Id = text;

			var icon = Root.AssertQ("Icon");
			icon.style.unityBackgroundImageTintColor = toastStyle.IconColor;
			icon.style.backgroundImage = Resources.Load<Texture2D>(toastStyle.IconPath);

			closeButton = Root.AssertQ<Button>("CloseButton");
			closeButton.clicked += Hide;
			closeButton.SetDisplay(!Platform.IsTvOs);
		}

		public void AddButton(SimpleUitkDialog.ButtonDefinition button) {
			var newButton = new Button { text = button.Text.ToUpper() };

			newButton.style.marginLeft = 40;

			newButton.AddToClassList("small");
			newButton.AddToClassList(button.Style switch {
				SimpleUitkDialog.ButtonStyle.Highlight => "highlight",
				SimpleUitkDialog.ButtonStyle.Default => "default",
				SimpleUitkDialog.ButtonStyle.Alternative => "alternative",
				SimpleUitkDialog.ButtonStyle.Danger => "danger",
				_ => "default"
			});

			if (button.Action != null) {
				// Action is invoked with a null argument. When both Action and AsyncAction are
				// set, only Action is wired.
				newButton.Clicked(() => button.Action?.Invoke(null));
			}
			else if (button.AsyncAction != null) {
				newButton.AsyncClicked(button.AsyncAction);
			}

			Root.AssertQ("Background").Add(newButton);
			// Moves the close button to the end of its parent's child list, so it comes after its
			// siblings.
			closeButton.BringToFront();
		}

		public void Show(TimeSpan? hideTimeout = null, bool hideDuplicates = true, bool isSilent = false) {
			// A silent toast is dropped quietly while one with the same Id is on screen, so a
			// repeated failure does not flash the same notice again.
			if (isSilent && IsShown(Id)) return;
			UIController.Instance.ToastController.ShowToast(this, hideTimeout, hideDuplicates);
		}

		public void Hide() => UIController.Instance.ToastController.HideToast(this);

		/// <summary>
		/// Removes every shown toast with this Id at once, without the fade-out that the instance
		/// Hide uses.
		/// </summary>
		public static void Hide(string toastId) => UIController.Instance.ToastController.HideToasts(toastId);

		public static bool IsShown(string toastId) => UIController.Instance.ToastController.IsShown(toastId);
	}
}
