/*
 * Shows the scanned devices for one source type. Awake attaches a ScanListViewController;
 * Initialize forwards visible-item changes and item selection to it and builds a spinner overlay
 * that is shown immediately. SetSourceType installs a ScannedDevicesDataSource and throws if one
 * is already set. LayoutChildren shrinks the overlay to a 30-high full-width strip once the data
 * source has rows, so found devices are not covered.
 */
using System;
using Caliburn.Micro;
using Newtonsoft.Json;
using Sydenor.Backend.Device;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Device.PlatformSpecific;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using UnityEngine;


namespace Sydenor.UI.Device
{
    public class ScanListView : UIListView
    {
        private DeviceSourceType type;
        public ScanListViewController Controller { get; private set; }

        public UIRect scanProgressOverlay;
        public UIWaitingIndicatorView scanProgressIndicator;
        protected override void Awake()
        {
            base.Awake();
            Controller = AddComponent<ScanListViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            OnVisibleItemsChanged.AddListener(UpdateVisibleItems);
            OnItemSelected.AddListener(Controller.ItemSelected);

            // loading indicator shouldn't be configurable in inspector
            scanProgressOverlay = UIRect.Create<UIRect>(transform);
            // The indicator is parented to the overlay and targeted at it, so resizing the overlay
            // in LayoutChildren resizes the spinner area as well.
            scanProgressIndicator = UIRect.Create<UIWaitingIndicatorView>(scanProgressOverlay.transform);
            scanProgressIndicator.BackgroundColor = Colors.Clear;
            scanProgressIndicator.SetTarget(scanProgressOverlay);
            scanProgressIndicator.Show();

            BackgroundColor = Colors.Design3.Background.Canvas;
        }

        protected override void OnDestroy()
        {
            // Removes the two listeners added in Initialize.
            OnVisibleItemsChanged.RemoveListener(UpdateVisibleItems);
            OnItemSelected.RemoveListener(Controller.ItemSelected);
        }


        public void SetSourceType(DeviceSourceType value)
        {
            type = value;
            // The type field is assigned before this check, so a rejected second call still
            // overwrites it.
            if (DataSource != null)
            {
                throw new InvalidOperationException("DeviceSourceType can be set just once");
            }
            DataSource = new ScannedDevicesDataSource(type);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // if part is already visible, scanning dialog shouldn't cover it
            if ((DataSource as ScannedDevicesDataSource)?.Data.Count > 0)
            {
                scanProgressOverlay.Width = Width;
                scanProgressOverlay.Height = 30;
                scanProgressOverlay.Layout(0.5f, 1f, 0.5f, 1f);
            }
            else
            { 
                scanProgressOverlay.Size = Size;
                scanProgressOverlay.Layout(0.5f, 0.5f, 0.5f, 0.5f);
            }

            // Marks the indicator for a fresh layout because its overlay's size may have just
            // changed.
            scanProgressIndicator.NeedsLayoutChildren = true;
        }
    }
}
