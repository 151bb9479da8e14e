/*
 * Lays out the desktop version of the trainer preparation screen: header and subtitle centred
 * across the full width, with the three cards centred beneath them, plus directional UI
 * navigation. Navigation is built in Start and rebuilt on every SetState, so the default selection
 * follows whether an adapter is on.
 */
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Styles;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Sydenor.UI.Login.Segmentation
{
    public class AutoscanCheckScreenDesktop : AutoscanCheckScreenBase
    {
        protected override LabelStyle TitleStyle() => LabelStyles.Display72;

        protected override LabelStyle SubtitleStyle() => LabelStyles.Text32Bold;
        
        /// <summary>
        /// Added in Initialize and used by UpdateNavigation, so SetState must not reach this screen
        /// before Initialize.
        /// </summary>
        private UINavigation navigation;

        protected override void Initialize()
        {
            base.Initialize();
            navigation = this.AddComponent<UINavigation>();
        }

        protected override void Start()
        {
            base.Start();
            UpdateNavigation();
        }

        protected override void GetRequirementCardPosition()
        {
            RequirementCard1.Top = ConnectTrainerCheckLabel.Bottom + BiggerSpacing;
            // Centres three cards with two 24 gaps: 3 * 552 + 48 = 1704 wide, so on a 1920 screen
            // Left = 108.
            RequirementCard1.Left = (Width -(RequirementCard1.Width * 3 + 2 * Gap))/2;
        }

        /// <summary>
        /// The header labels may wrap up to the full screen width.
        /// </summary>
        protected override float GetHeaderTrimSize() => Width;
        
        protected override void GetConnectHeaderPosition()
        {
            // The header sits TopMargin below the top, 152 by default, and is centred
            // horizontally.
            ConnectTrainerHeader.Alignment = TextAnchor.MiddleCenter;
            ConnectTrainerCheckLabel.Alignment = TextAnchor.MiddleCenter;
            ConnectTrainerHeader.Top = TopMargin;
            ConnectTrainerHeader.CenterX = Width / 2;
        }

        protected override AutoscanCheckCardBase CreateCheckCard(string name)
            => Create<AutoscanCheckCardDesktop>(transform, name);
        
        

        public override void SetState(bool isAdapterOn)
        {
            base.SetState(isAdapterOn);
            UpdateNavigation();
        }

        private void UpdateNavigation()
        {
            // Cleared first so each rebuild starts with no entries rather than adding duplicates.
            navigation.Clear();

            var startScan = navigation.Add(StartScanButton.ButtonComponent);
            var manual = navigation.Add(ConnectManuallyButton.ButtonComponent);
            var close = navigation.Add(CloseButton.ButtonComponent);

            // Read from the controller, which sets IsAnyAdapterOn before calling SetState, so the
            // navigation matches the state just applied.
            if (controller.IsAnyAdapterOn)
            {
                // Left and Right toggle between the two connect buttons, Up and Down jump to
                // close, and close returns to start scan.
                startScan.Left(manual).Right(manual).Up(close).Down(close);
                manual.Left(startScan).Right(startScan).Up(close).Down(close);
                close.Up(startScan).Down(startScan);

                navigation.Default = startScan;

                EventSystem.current.SetSelectedGameObject(StartScanButton.ButtonComponent.gameObject);
            }
            else
            {
                // With no adapter on, close is the default and selected, and no direction links
                // are set.
                navigation.Default = close;

                EventSystem.current.SetSelectedGameObject(CloseButton.ButtonComponent.gameObject);
            }

            navigation.UpdateTopology();
        }
    }

}
