/*
 * Shows an overlay popup that lists pace partners, each with an avatar, first name and w/kg value,
 * and marks whether the group was increased or decreased. LoadViews takes the list's first child
 * as the row template and then empties the list, so it must run before SetPartners adds rows. Each
 * SetPartners call rebuilds the rows and restarts a four-second timer that closes the popup.
 * Escape, a backdrop click or the timer all go through Close, which raises OnClose after the base
 * close.
 */
using Sydenor.Backend.Utils;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.Training.PacePartnerRiders;
using System;
using System.Collections.Generic;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.PacePartners
{
    public class PacePartnerAdjustPopupScreen : UitkScreen, IScaling<DashboardScaling>
    {
        private VisualElement backdrop;

        private VisualElement increaseAction;
        private VisualElement decreaseAction;

        private VisualElement pacePartnerList;

        private VisualTreeAsset pacePartnerAsset;

        /// <summary>
        /// Handle to the pending auto-close, kept so a later SetPartners call can stop it before
        /// starting a new one.
        /// </summary>
        private IVisualElementScheduledItem scheduledClose;

        public override string AnalyticName => "pace-partner-adjust-popup";
        protected override bool ApplySafeRightOffset => true;
        public Action OnClose { get; set; }

        protected override void Awake()
        {
            base.Awake();
            IsOverlayScreen = true;
        }

        public override void OnEscape()
        {
            Close();
        }

        public override void Close()
        {
            base.Close();
            // Raised after the base close so listeners, such as the observer that clears its
            // reference, see the screen already closed.
            OnClose?.Invoke();
        }

        public void SetPartners(List<(int id, float wkg)> partners, bool increased)
        {
            increaseAction.SetDisplay(increased);
            decreaseAction.SetDisplay(!increased);

            // Old rows are removed so that repeated calls replace the list instead of appending to
            // it.
            pacePartnerList.Clear();

            foreach (var partner in partners)
            {
                AddPacePartner(partner.id, partner.wkg);
            }

            // Pausing the previous countdown means a second update restarts the full four seconds
            // instead of closing at the earlier deadline.
            scheduledClose?.Pause();

            scheduledClose = root.schedule.Execute(() =>
            {
                Close();
            });

            // The delay is in milliseconds, so the popup closes four seconds after the latest
            // update.
            scheduledClose.ExecuteLater(4000L);
        }

        protected override void LoadViews()
        {
            base.LoadViews();

            backdrop = root.AssertQ("Backdrop");

            increaseAction = root.AssertQ("IncreaseAction");
            decreaseAction = root.AssertQ("DecreaseAction");

            pacePartnerList = root.AssertQ("PacePartnerList");
            // The template must be read from the sample child before the Clear below removes it,
            // and that sample never appears as a real row.
            pacePartnerAsset = pacePartnerList[0].GetTemplate();
            pacePartnerList.Clear();

            backdrop.Clicked(OnEscape);

            ReScan();
        }

        private void AddPacePartner(int id, float wkg)
        {
            var (avatarPath, firstName) = PacePartnerRidersFactory.GetProfileData(id);

            var view = pacePartnerAsset.Instantiate();

            var avatar = view.AssertQ("AvatarImage");
            avatar.style.backgroundImage = UnityEngine.Resources.Load<UnityEngine.Texture2D>(avatarPath);

            view.AssertQ<Label>("NameLabel").text = firstName;
            view.AssertQ<Label>("Power").text = Units.FormatWkg(wkg);

            pacePartnerList.Add(view);
        }
    }
}
