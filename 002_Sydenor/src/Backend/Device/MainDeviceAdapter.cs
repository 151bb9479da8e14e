/*
 * Combines the ANT, BLE, Wi-Fi (Wahoo FTNP) and simulator device adapters behind one
 * IDeviceAdapter. Each sub-adapter is created in the constructor, and any that config disables or
 * that fails to construct is skipped. Scans and resets are passed to every sub-adapter that is not
 * disposed. Device creation and signal lookup return the first non-null answer in creation order,
 * so that order sets priority. Overall and per-interface state are folded so any On beats any
 * NotReady, which beats Unavailable. Dispose disposes and drops all sub-adapters, after which the
 * scan, reset, create, release, signal and device-listing calls throw ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using JetBrains.Annotations;
using NLog;
using Sydenor.Backend.Device.Ant;
using Sydenor.Backend.Device.Ble;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.Device.WahooFtnp;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Network.Retry;
using Sydenor.Backend.Network.Zeroconf;
using Sydenor.Backend.NetworkChecking;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;
using PeldaRia.Configurations;
using PeldaRia.Logging;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Device
{
	[UsedImplicitly]
	public sealed class MainDeviceAdapter : IDeviceAdapter, IDisposable
	{
		/// <summary>
		/// Detailed error logging in CreateDevice applies only when debug logging is on and the
		/// config flag DebugAnyDeviceAdapter is set.
		/// </summary>
		private static bool Debug => Log.IsDebugEnabled && AppConfig.DebugAnyDeviceAdapter;

		public DeviceAdapterState State
		{
			get
			{
				// Disposal is checked first, so a disposed adapter reports Disposed even though
				// its list is cleared. Otherwise one On sub-adapter is enough: BLE On with ANT
				// NotReady gives On. With no sub-adapters at all the result is Unavailable.
				if (IsDisposed)
				{
					return DeviceAdapterState.Disposed;
				}
				if (subAdapters.Any((IDeviceAdapter a) => a.State == DeviceAdapterState.On))
				{
					return DeviceAdapterState.On;
				}
				if (subAdapters.Any((IDeviceAdapter a) => a.State == DeviceAdapterState.NotReady))
				{
					return DeviceAdapterState.NotReady;
				}
				return DeviceAdapterState.Unavailable;
			}
		}

		/// <summary>
		/// Disposed sub-adapters are skipped before their IsScanning is read.
		/// </summary>
		public bool IsScanning => subAdapters.Any((IDeviceAdapter adapter) => !adapter.IsDisposed && adapter.IsScanning);

		/// <summary>
		/// Only sub-adapters that are currently On contribute interfaces, and Distinct drops an
		/// interface reported by more than one of them.
		/// </summary>
		public IEnumerable<ConnectionInterface> Interfaces => (from s in subAdapters.Where((IDeviceAdapter s) => s.State == DeviceAdapterState.On)
			from i in s.Interfaces
			select i).Distinct();

		public bool IsDisposed { get; private set; }

		/// <summary>
		/// Insertion order is the constructor's creation order (ANT, BLE, WTNP, simulator) and acts
		/// as priority for CreateDevice and SignalStrength. An adapter missing from the list was
		/// disabled or failed to construct.
		/// </summary>
		private readonly List<IDeviceAdapter> subAdapters = new List<IDeviceAdapter>();

		private readonly IPlatformProvider platformProvider;

		private readonly IRetryPolicyFactory retryPolicyFactory;

		private readonly IUserSettingsManager userSettingsManager;

		private readonly INetworkCheckingManager networkCheckingManager;

		private static readonly ILogger Log = SydenorLogger.GetLogger();

		/// <summary>
		/// Not readonly because Dispose clears it. The create methods hand it to each sub-adapter.
		/// </summary>
		private IDeviceEnvironment settings;

		public MainDeviceAdapter(IDeviceEnvironment settings, IPlatformProvider platformProvider, INetServiceBrowserFactory netServiceBrowserFactory, IRetryPolicyFactory retryPolicyFactory, IUserSettingsManager userSettingsManager, INetworkCheckingManager networkCheckingManager, IBuildConfig config = null)
		{
			Log.Info("Device main manager starting");
			this.settings = settings ?? throw new ArgumentNullException("settings");
			this.platformProvider = platformProvider ?? throw new ArgumentNullException("platformProvider");
			this.retryPolicyFactory = retryPolicyFactory ?? throw new ArgumentNullException("retryPolicyFactory");
			this.userSettingsManager = userSettingsManager ?? throw new ArgumentNullException("userSettingsManager");
			this.networkCheckingManager = networkCheckingManager ?? throw new ArgumentNullException("networkCheckingManager");
			// Each create method catches and logs its own failure, so one missing radio or driver
			// does not stop the rest. The simulator is attempted regardless of config.
			CreateAntAdapter();
			CreateBleAdapter();
			CreateWtnpAdapter(netServiceBrowserFactory);
			CreateSimulatorAdapter();
			Log.Info("Device main manager started");
		}

		private void CreateAntAdapter()
		{
			if (AppConfig.DisableAntAdapter)
			{
				return;
			}
			// When the factory reports ANT+ unsupported, ANT is skipped silently, without an
			// exception or a log entry.
			if (!AntDeviceAdapterFactory.AntPlusSupported)
			{
				return;
			}
			try
			{
				subAdapters.Add(new AntDeviceAdapter(settings));
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Unable to init {Adapter}: {Message}", "AntDeviceAdapter", ex.Message);
			}
		}

		private void CreateBleAdapter()
		{
			if (AppConfig.DisableBleAdapter)
			{
				return;
			}
			try
			{
				subAdapters.Add(new BleDeviceAdapter(settings));
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Unable to init {Adapter}: {Message}", "BleDeviceAdapter", ex.Message);
			}
		}

		private void CreateSimulatorAdapter()
		{
			try
			{
				subAdapters.Add(new Sydenor.Backend.Device.Simulator.SimulatorDeviceAdapter(settings));
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Unable to init {Adapter}: {Message}", "SimulatorDeviceAdapter", ex.Message);
			}
		}

		private void CreateWtnpAdapter(INetServiceBrowserFactory netServiceBrowserFactory)
		{
			try
			{
				WahooFtnpDeviceAdapter wahooFtnpDeviceAdapter = new WahooFtnpDeviceAdapter(netServiceBrowserFactory, platformProvider, networkCheckingManager, settings, Clock.ClockInstance, retryPolicyFactory);
				// The adapter is added whether or not Wi-Fi sensors are enabled, so
				// EnableWifiInterface can switch it on later. Only its initial enabled state
				// follows the local setting.
				if (userSettingsManager.GetLocalSettings().WifiSensorEnabled)
				{
					wahooFtnpDeviceAdapter.Enable();
				}
				else
				{
					wahooFtnpDeviceAdapter.Disable();
				}
				subAdapters.Add(wahooFtnpDeviceAdapter);
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Unable to init {Adapter}: {Message}", "WahooFtnpDeviceAdapter", ex.Message);
			}
		}

		/// <summary>
		/// Returns a lazy filter over the live list, so it reflects later changes and yields
		/// nothing after Dispose. Disposed sub-adapters are not filtered out here.
		/// </summary>
		public IEnumerable<IDeviceAdapter> GetAdapters(Func<IDeviceAdapter, bool> filter)
		{
			return subAdapters.Where(filter);
		}

		public void Reset()
		{
			CheckDisposed();
			foreach (IDeviceAdapter item in subAdapters.Where((IDeviceAdapter adapter) => !adapter.IsDisposed))
			{
				item.Reset();
			}
		}

		public SignalStrength SignalStrength(string deviceAddress)
		{
			CheckDisposed();
			// Asks every sub-adapter in creation order and returns the first non-null strength, or
			// null when none knows the address.
			foreach (IDeviceAdapter subAdapter in subAdapters)
			{
				SignalStrength signalStrength = subAdapter.SignalStrength(deviceAddress);
				if (signalStrength != null)
				{
					return signalStrength;
				}
			}
			return null;
		}

		public DeviceAdapterState GetState(ConnectionInterface connectionInterface)
		{
			if (IsDisposed)
			{
				return DeviceAdapterState.Disposed;
			}
			// Only sub-adapters that list this interface are considered, so an interface that no
			// adapter offers yields Unavailable.
			IDeviceAdapter[] interfaceAdapters = subAdapters.Where((IDeviceAdapter m) => m.Interfaces.Contains(connectionInterface)).ToArray();
			if (interfaceAdapters.Any((IDeviceAdapter adapter) => adapter.State == DeviceAdapterState.On))
			{
				return DeviceAdapterState.On;
			}
			if (interfaceAdapters.Any((IDeviceAdapter adapter) => adapter.State == DeviceAdapterState.NotReady))
			{
				return DeviceAdapterState.NotReady;
			}
			return DeviceAdapterState.Unavailable;
		}

		public bool StartScan()
		{
			CheckDisposed();
			bool result = false;
			foreach (IDeviceAdapter item in subAdapters.Where((IDeviceAdapter adapter) => !adapter.IsDisposed))
			{
				// The non-short-circuit |= lets every sub-adapter start scanning even after one
				// has returned true. The result is true if at least one started.
				result |= item.StartScan();
			}
			return result;
		}

		public void StopScan()
		{
			CheckDisposed();
			foreach (IDeviceAdapter item in subAdapters.Where((IDeviceAdapter adapter) => !adapter.IsDisposed))
			{
				item.StopScan();
			}
		}

		public bool IsDeviceCreated(DeviceInfo deviceInfo)
		{
			// There is no disposal check here. After Dispose the list is empty and this returns
			// false.
			return subAdapters.Any((IDeviceAdapter adapter) => adapter.IsDeviceCreated(deviceInfo));
		}

		public BaseDevice CreateDevice(DeviceInfo deviceInfo)
		{
			CheckDisposed();
			if (deviceInfo == null)
			{
				throw new ArgumentNullException("deviceInfo");
			}
			if (Log.IsInfoEnabled)
			{
				Log.Info("Creating device: {Device}", deviceInfo.DebugString());
			}
			// Sub-adapters are tried in creation order and the first non-null device wins. An
			// adapter that throws is logged and the next one is tried, so null means none could
			// create the device.
			foreach (IDeviceAdapter adapter in subAdapters)
			{
				if (adapter.IsDisposed)
				{
					continue;
				}
				try
				{
					BaseDevice baseDevice = adapter.CreateDevice(deviceInfo);
					if (baseDevice != null)
					{
						return baseDevice;
					}
				}
				catch (Exception exception)
				{
					// The message is built lazily by the lambda, and the Debug flag is passed
					// along to ErrorOncePerAppOrDebug.
					Log.ErrorOncePerAppOrDebug(exception, Debug, () => $"Unable to create device {deviceInfo} on {adapter.GetType()}", "CreateDevice", adapter.GetType(), deviceInfo);
				}
			}
			return null;
		}

		public BaseDevice[] DisableWifiInterface()
		{
			// The Wi-Fi adapter is absent only when its construction failed. It is disabled only
			// when On, and the devices returned by Disable go back to the caller. Every other case
			// returns an empty array.
			WahooFtnpDeviceAdapter wahooFtnpDeviceAdapter = (WahooFtnpDeviceAdapter)subAdapters.FirstOrDefault((IDeviceAdapter s) => s is WahooFtnpDeviceAdapter);
			if (wahooFtnpDeviceAdapter == null)
			{
				return Array.Empty<BaseDevice>();
			}
			if (wahooFtnpDeviceAdapter.State == DeviceAdapterState.On)
			{
				return wahooFtnpDeviceAdapter.Disable();
			}
			return Array.Empty<BaseDevice>();
		}

		public void EnableWifiInterface()
		{
			WahooFtnpDeviceAdapter wahooFtnpDeviceAdapter = (WahooFtnpDeviceAdapter)subAdapters.FirstOrDefault((IDeviceAdapter s) => s is WahooFtnpDeviceAdapter);
			// Enabling is attempted only from Unavailable. An adapter that is On or NotReady is
			// left as is, and a missing one only logs a warning.
			if (wahooFtnpDeviceAdapter == null)
			{
				Log.Warn("Unable to turn on WTNP interface, because it is not created");
			}
			else if (wahooFtnpDeviceAdapter.State == DeviceAdapterState.Unavailable)
			{
				wahooFtnpDeviceAdapter.Enable();
			}
		}

		public bool ReleaseDevice(BaseDevice device)
		{
			CheckDisposed();
			if (Log.IsInfoEnabled)
			{
				Log.Info("Releasing device: {Device}", device.DeviceInfo.DebugString());
			}
			// Any stops at the first live sub-adapter that reports releasing the device, so later
			// adapters are not asked.
			return subAdapters.Where((IDeviceAdapter adapter) => !adapter.IsDisposed).Any((IDeviceAdapter adapter) => adapter.ReleaseDevice(device));
		}

		public IEnumerable<BaseDevice> GetDevices()
		{
			CheckDisposed();
			// The devices are collected into a new list, so later changes in the sub-adapters do
			// not alter what the caller holds.
			List<BaseDevice> list = new List<BaseDevice>();
			foreach (IDeviceAdapter item in subAdapters.Where((IDeviceAdapter adapter) => !adapter.IsDisposed))
			{
				list.AddRange(item.GetDevices());
			}
			return list;
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			// Repeated calls do nothing. Only the disposing path touches the sub-adapters and
			// settings. The finalizer path just marks the object disposed.
			if (IsDisposed)
			{
				return;
			}
			if (disposing)
			{
				// Sub-adapters are disposed before the list is cleared. Afterwards GetAdapters and
				// IsDeviceCreated see an empty list.
				subAdapters.ForEach((IDeviceAdapter s) => s.Dispose());
				subAdapters.Clear();
				settings = null;
				Log.Debug("Device main manager disposed");
			}
			IsDisposed = true;
		}

		~MainDeviceAdapter()
		{
			Dispose(disposing: false);
		}

		private void CheckDisposed()
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException("MainDeviceAdapter");
			}
		}
	}
}
