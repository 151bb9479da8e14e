/*
 * Hosts all toasts in their own UIDocument, which Awake creates together with a copied panel whose
 * sorting order is ScreenOrder.Toasts and which follows dashboard scaling. A queue records the
 * toasts currently shown, and every visibility query reads from it. Showing a toast adds it to the
 * queue and the container with a fade-in, and schedules automatic removal. Hiding takes the toast
 * out of the queue at once but detaches its element only after a short fade.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.UI.Controller;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Toasts {
	public class ToastController : MonoBehaviourWithLog {
		private UIDocument document;
		private VisualElement toastContainer;

		/// <summary>
		/// Toasts are removed by rebuilding the queue rather than dequeuing, so a toast can leave
		/// from any position.
		/// </summary>
		private Queue<Toast> toasts = new();
		private VisualElement Root => document.rootVisualElement;

		void Awake() {
			document = gameObject.AddComponent<UIDocument>();
			CreatePanelSettings();

			document.visualTreeAsset = UitkScreensManager.ToastContainer;
			toastContainer = Root.AssertQ("Container");
		}

		public void ShowToast(Toast toast, TimeSpan? hideTimeout = null, bool hideDuplicates = true) {
			// Showing the same instance twice is a no-op. Another instance with the same Id counts
			// as a duplicate instead.
			if (toasts.Contains(toast)) {
				log.Info("Toast {Id} is already displayed", toast.Id);
				return;
			}

			if (hideDuplicates) {
				// Duplicates are detached immediately, with no fade.
				HideDuplicates(toast.Id);
			}

			toasts.Enqueue(toast);

			var ve = toast.Root;
			ve.AddToClassList("fade");
			toastContainer.Add(ve);
			// The element enters with the fade class and loses it 10 ms later, so it starts in the
			// faded state before changing.
			ve.schedule.Execute(() => ve.RemoveFromClassList("fade")).StartingIn(10);
			ScheduleRemove(toast, hideTimeout);
		}

		public void HideToast(Toast toast) {
			if (!toasts.Contains(toast)) return;

			toasts = new Queue<Toast>(toasts.Where(x => x != toast).ToList());
			FadeOutAndRemove(toast);
		}

		public void HideToasts(string toastId) => HideDuplicates(toastId);

		public bool IsShown(Toast toast) => toasts.Contains(toast);

		public bool IsShown(string toastId) => toasts.Any(x => x.Id == toastId);

		public void SetBottomMargin(float bottomMargin) {
			toastContainer.style.marginBottom = bottomMargin;
		}

		public void ResetBottomMargin() {
			toastContainer.style.marginBottom = 0;
		}

		private void HideDuplicates(string toastId) {
			var existingToasts = toasts.Where(x => x.Id == toastId).ToList();
			toasts = new Queue<Toast>(toasts.Where(x => x.Id != toastId).ToList());
			existingToasts.ForEach(x => x.Root.RemoveFromHierarchy());
		}

		private void ScheduleRemove(Toast toast, TimeSpan? hideTimeout) {
			// The explicit argument wins, then the toast's own Timeout, then 6 s. For example, an
			// Info toast shown without arguments and with no style timeout is removed after 6000
			// ms.
			var timeout = hideTimeout ?? toast.Timeout ?? Toast.DefaultHideTimeout;
			if (timeout.TotalMilliseconds <= 0) return;

			// If the toast was already hidden, the guard in HideToast makes this scheduled call do
			// nothing.
			toast.Root.schedule.Execute(() => HideToast(toast)).StartingIn((long)timeout.TotalMilliseconds);
		}

		private void FadeOutAndRemove(Toast toast) {
			toast.Root.EnableInClassList("fade", true);
			// The element stays attached for 300 ms so the fade can play before it is removed.
			toast.Root.schedule.Execute(toast.Root.RemoveFromHierarchy).StartingIn(300);
		}

		private void CreatePanelSettings() {
			var panelSettings = Instantiate(UitkScreensManager.Instance.PanelSettings);
			panelSettings.sortingOrder = ScreenOrder.Toasts;
			// The subscription re-applies scaling on later changes, and the next call applies the
			// current scaling straight away.
			Scaler.OnScalingChanged += () => Scaler.ApplyScaling(panelSettings, Scaler.DashboardScaling);
			Scaler.ApplyScaling(panelSettings, Scaler.DashboardScaling);
			document.panelSettings = panelSettings;
		}
	}
}
