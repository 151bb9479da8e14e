/*
 * Supplies the device list view with a single section of rows, one per DeviceInfo in Data, which
 * ScanListViewController edits directly and then reloads. GetItem reuses recycled rows and sets
 * the interface badge and source-type icon, while UpdateItem fills in name, manufacturer, signal
 * strength and selection for a row that is visible. The list has no headers.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using Sydenor.Backend.Device;
using PeldaRia.UI;
using PeldaRia.UI.ListView;

namespace Sydenor.UI.Device {
    public class ScannedDevicesDataSource : IListViewDataSource {
        /// <summary>
        /// A single recycle key shared by all rows.
        /// </summary>
        private const string RecycleId = nameof(ScannedDeviceItemView);

        private readonly DeviceSourceType type;
        private readonly IDeviceAdapter mainDeviceAdapter;
        public readonly IList<DeviceInfo> Data = new List<DeviceInfo>();

        public ScannedDevicesDataSource(DeviceSourceType type) {
            this.type = type;
            // Used in UpdateItem to look up each device's signal strength by its address.
            mainDeviceAdapter = IoC.Get<MainDeviceAdapter>();
        }

        public int GetSectionCount(UIListView listView) {
            return 1;
        }

        public int GetRowCount(UIListView listView, int section) {
            return Data.Count;
        }

        public UIListViewItem GetItem(UIListView listView, int section, int row) {
            var info = Data[row];
            var view = (ScannedDeviceItemView) listView.GetRecycledItem(RecycleId);
            // A null from the recycler means a new row is created and tagged with RecycleId so it
            // can be reused later.
            if (view == null) {
                view = UIRect.Create<ScannedDeviceItemView>(listView.transform);
                view.RecycleId = RecycleId;
            }
            view.name = $"ScannedDeviceItemView[{row}]";
            view.SetInterface(info);
            view.SetSourceType(type);
            return view;
        }

        public void UpdateItem(UIListView listView, int section, int row) {
            // Rows that are not currently visible are skipped.
            if (!(listView.GetVisibleItem(new ListViewPath(section, row)) is ScannedDeviceItemView view))
                return;

            var info = Data[row];
            view.SetName(info.Name);
            view.SetManufacturer(info.Manufacturer);
            view.SetSignalStrength(mainDeviceAdapter.SignalStrength(info.Address));
            view.SetSelected(listView.IsItemSelected(new ListViewPath(section, row)));
        }

        public float GetItemHeight(UIListView listView, int section, int row) {
            // Every row has the same fixed height.
            return 152;
        }

        public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy) {
            // No headers: null with zero height.
            autoDestroy = true;
            return null;
        }

        public float GetHeaderHeight(UIListView listView, int section) {
            return 0;
        }
    }
}
