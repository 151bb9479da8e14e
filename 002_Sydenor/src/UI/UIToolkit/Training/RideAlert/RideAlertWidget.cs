/*
 * Shows queued alerts one at a time, each for five seconds. PushAlert queues an alert and shows it
 * at once only when nothing is on screen. A 250 ms update checks whether the current alert has
 * expired and then shows the next one, or hides the widget when the queue is empty. The widget
 * starts hidden.
 */
using System;
using System.Collections.Generic;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Customization;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.RideAlert
{
    /// <summary>
    /// Ride screen pop-up for reached levels and completed achievements. Alerts pushed while one is
    /// shown wait in turn; each stays up for DisplaySeconds.
    /// </summary>
    public class RideAlertWidget : UitkTemplateScript, ITrainingScreenWidget
    {
        private const float DisplaySeconds = 5f;

        private readonly Queue<RideAlertData> alerts = new Queue<RideAlertData>();
        private readonly Label primaryLeftLabel;
        private readonly Label primaryRightLabel;
        private readonly Label secondaryLabel;
        /// <summary>
        /// Game time in seconds when the shown alert expires. MinValue means no alert has been
        /// shown yet.
        /// </summary>
        private float hideAt = float.MinValue;

        public RideAlertWidget(VisualElement root) : base(root)
        {
            primaryLeftLabel = root.Q<Label>("PrimaryTextLeft");
            primaryRightLabel = root.Q<Label>("PrimaryTextRight");
            secondaryLabel = root.Q<Label>("SecondaryText");
            SetDisplay(false);
            // The expiry is only checked every 250 ms, so an alert can stay up for about 5.25
            // seconds.
            RegisterUpdateFunc(SparseUpdate, TimeSpan.FromMilliseconds(250));
        }

        public void PushAlert(RideAlertData data)
        {
            alerts.Enqueue(data);
            // While an alert is showing, the new one just waits in the queue for SparseUpdate.
            if (!GetDisplay())
            {
                ShowNext();
            }
        }

        private void SparseUpdate()
        {
            // Runs only while shown. An expired alert is replaced by the next one, or the widget
            // is hidden if none is queued.
            if (GetDisplay() && UnityEngine.Time.time >= hideAt)
            {
                ShowNext();
            }
        }

        private void ShowNext()
        {
            if (alerts.Count == 0)
            {
                SetDisplay(false);
                return;
            }

            var data = alerts.Dequeue();
            // Labels missing from the template are skipped, so the other fields still update.
            if (primaryLeftLabel != null) primaryLeftLabel.text = data.PrimaryTextLeft;
            if (primaryRightLabel != null) primaryRightLabel.text = data.PrimaryTextRight;
            if (secondaryLabel != null) secondaryLabel.text = data.SecondaryText;
            hideAt = UnityEngine.Time.time + DisplaySeconds;
            SetDisplay(true);
        }
    }
}
