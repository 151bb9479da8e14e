/*
 * Listens to an Elite Square bike controller over BLE. It subscribes to a status characteristic
 * for gear state and a buttons characteristic for button events, and it refuses every command.
 * Status notifications are parsed, turned into a 0-based GearIndicator plus a shifting type, and
 * CurrentGearChanged fires only when that indicator differs from the stored one. Button
 * notifications are parsed into twenty events, passed to SquareButtonsUpdated and then to the base
 * characteristic-changed path. The service counts as ready once every characteristic that was
 * found has subscribed, and a subscription failure or a parse failure puts it in Failed state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Logging;
using Sydenor.Backend.Device.Shifting;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.Elite
{
    public class EliteSquareService : BleService, IShiftingIndicator
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Each stays null when the device lacks it, and CheckState then treats that characteristic
        /// as not required.
        /// </summary>
        private BleCharacteristicInfo squareStatusCharacteristic;
        private BleCharacteristicInfo squareButtonsCharacteristic;

        /// <summary>
        /// Set to true only in the matching subscription callback on success. CheckState reads them
        /// to decide readiness.
        /// </summary>
        private bool squareStatusSubscribed;
        private bool squareButtonsSubscribed;

        /// <summary>
        /// Replaced only when a status notification yields a different indicator, so it always
        /// holds the last reported gear.
        /// </summary>
        public GearIndicator CurrentGearIndicator { get; private set; }
        public ShiftingType ShiftingType { get; private set; }

        public event Action<IReadOnlyList<EliteSquareButtonEvent>> SquareButtonsUpdated;
        /// <summary>
        /// Handlers receive the new indicator first and the previous one second.
        /// </summary>
        public event Action<GearIndicator, GearIndicator> CurrentGearChanged;

        /// <summary>
        /// Lets callers skip building debug-only arguments, such as the joined pressed-button list,
        /// when debug logging is off.
        /// </summary>
        private static bool Debug => Log.IsDebugEnabled;

        public EliteSquareService(BleServiceInfo serviceInfo, IDeviceEnvironment settings, IBleHwInterface hwInterface, ServiceStateChanged serviceStateChanged, ServiceCapabilitiesUpdated serviceCapabilitiesUpdated)
            : base(serviceInfo, settings, hwInterface, serviceStateChanged, serviceCapabilitiesUpdated)
        {
            // Default to front and rear; first status read may update this.
            ShiftingType = ShiftingType.FronAndRear;
            // Starting at (0,0) means a first status of front 1, rear 1 converts to (0,0). That
            // equals this value, so no change event fires for it.
            CurrentGearIndicator = new GearIndicator(0, 0);
        }

        protected override BleCharacteristicInfo GetCharacteristicForCommandType(CommandType type)
        {
            // Elite Square is a read-only input device (no writable characteristics used by this service today).
            return null;
        }

        /// <summary>
        /// Always refuses and returns false, since no command type maps to a characteristic in this
        /// service.
        /// </summary>
        public override bool SendCommand(Command command)
        {
            Log.Warn("[{Device}] SendCommand not supported for EliteSquare service", ServiceInfo.ToLogObject());
            return false;
        }

        protected override void CharacteristicsDiscovered(BleResponse<List<BleCharacteristicInfo>> response)
        {
            response.Data.ForEach(characteristic =>
            {
                if (characteristic.MatchGuid(BleApi.Characteristics.EliteStatusSquareBike))
                {
                    squareStatusCharacteristic = characteristic;
                    // Subscribing is requested during discovery. The first callback records the
                    // subscription result, and the second handles each notification.
                    SubscribeCharacteristic(squareStatusCharacteristic, SquareStatusSubscribed, SquareStatusRead);
                }
                else if (characteristic.MatchGuid(BleApi.Characteristics.EliteStatusButtonsBike))
                {
                    squareButtonsCharacteristic = characteristic;
                    SubscribeCharacteristic(squareButtonsCharacteristic, SquareButtonsSubscribed, SquareButtonsRead);
                    // The remote-control capability is offered only when the buttons
                    // characteristic exists.
                    CheckAndAddCapabilities(SydenorAttribute.None, DeviceSourceType.RemoteControl);
                }
            });

            if (Debug)
            {
                Log.Debug("[{Device}] EliteSquare characteristics discovered: Status={Status}, Buttons={Buttons}", ServiceInfo.ToLogObject(),
                    squareStatusCharacteristic != null, squareButtonsCharacteristic != null);
            }
            
            // One characteristic is enough to run; the service fails only when neither is present.
            if (squareStatusCharacteristic == null && squareButtonsCharacteristic == null)
            {
                Log.Error("[{Device}] No Elite Square characteristics found", ServiceInfo.ToLogObject());
                State = ServiceState.Failed;
            }
            
            // Readiness is re-evaluated here and again in each subscription callback, as the
            // subscriptions complete later.
            CheckAndSetState();
        }

        private void SquareStatusSubscribed(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse response)
        {
            if (response.IsSuccess)
            {
                if (Debug)
                {
                    Log.Debug("[{Device}] EliteStatusSquareBike subscribed successfully", characteristic.ToLogObject());
                }
                squareStatusSubscribed = true;
            }
            else
            {
                Log.Error("[{Device}] Failed to subscribe to EliteStatusSquareBike", characteristic.ToLogObject());
                // A failed subscription fails the whole service, even when the other
                // characteristic subscribed.
                State = ServiceState.Failed;
            }

            CheckAndSetState();
        }

        private void SquareStatusRead(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            EliteSquareStatusValue statusValue;
            try
            {
                // A payload that can't be parsed fails the service and returns before any gear
                // state changes.
                statusValue = new EliteSquareStatusValue(response.Data);
            }
            catch (Exception e)
            {
                Log.Error(e, "[{Device}] EliteStatusSquareBike parse error: {Data}", characteristic.ToLogObject(), response.Data?.ToHexString());
                State = ServiceState.Failed;
                return;
            }

            try
            {
                GearIndicator newGearIndicator;
                
                // Sequential gears are 1-based on the device. Gear 5 becomes index 4, and a
                // reported 0 stays at 0 instead of going negative.
                if (statusValue.IsSequentialGear)
                {
                    // Sequential mode: convert 1-based API gear to 0-based internal representation
                    newGearIndicator = new GearIndicator(statusValue.CurrentSequentialGear > 0 ? statusValue.CurrentSequentialGear - 1 : 0);
                    ShiftingType = ShiftingType.Sequential;
                }
                else
                {
                    // Non-sequential: convert to zero-based indicator
                    byte frontGear = statusValue.CurrentFrontGear;
                    byte rearGear = statusValue.CurrentRearGear;
                    
                    // Out-of-range gears are clamped to the gear count before conversion. With
                    // front 3 and a count of 2, the gear becomes 2 and then index 1.
                    if (frontGear > statusValue.FrontGearCount)
                    {
                        Log.Warn("[{Device}] CurrentFrontGear ({FrontGear}) > FrontGearCount ({FrontGearCount}), clamping",
                            characteristic.ToLogObject(), frontGear, statusValue.FrontGearCount);
                        frontGear = statusValue.FrontGearCount;
                    }
                    if (rearGear > statusValue.RearGearCount)
                    {
                        Log.Warn("[{Device}] CurrentRearGear ({RearGear}) > RearGearCount ({RearGearCount}), clamping",
                             characteristic.ToLogObject(), rearGear, statusValue.RearGearCount);
                        rearGear = statusValue.RearGearCount;
                    }
                    
                    // Converts to 0-based, with 0 guarded. Front 2 and rear 11 become (1, 10).
                    int front = frontGear > 0 ? frontGear - 1 : 0;
                    int rear = rearGear > 0 ? rearGear - 1 : 0;
                    
                    newGearIndicator = new GearIndicator(front, rear);
                    ShiftingType = ShiftingType.FronAndRear;
                }
                
                // Notify only on change; guard handler exceptions so downstream bugs don't kill the characteristic callback.
                if (!newGearIndicator.Equals(CurrentGearIndicator))
                {
                    // The stored indicator is updated before handlers run, so they see the new
                    // value as current. A handler exception is logged without undoing the update.
                    GearIndicator previousGear = CurrentGearIndicator;
                    CurrentGearIndicator = newGearIndicator;

                    try
                    {
                        CurrentGearChanged?.Invoke(CurrentGearIndicator, previousGear);
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "[{Device}] EliteStatusSquareBike CurrentGearChanged handler error: Current={Current}, Previous={Previous}",
                            characteristic.ToLogObject(), CurrentGearIndicator, previousGear);
                    }
                }

                if (Debug)
                {
                    if (statusValue.IsSequentialGear)
                    {
                        Log.Debug("[{Device}] Status: Seq={Gear}/{Total}, Profile={P}, Batt={B}%",
                            characteristic.ToLogObject(),
                            statusValue.CurrentSequentialGear, statusValue.SequentialTotalGears,
                            statusValue.ActiveProfile, statusValue.BatteryPercent);
                    }
                    else
                    {
                        Log.Debug("[{Device}] Status: Front={F}/{FC}, Rear={R}/{RC}, Profile={P}, Batt={B}%",
                            characteristic.ToLogObject(),
                            statusValue.CurrentFrontGear, statusValue.FrontGearCount,
                            statusValue.CurrentRearGear, statusValue.RearGearCount,
                            statusValue.ActiveProfile, statusValue.BatteryPercent);
                    }
                }
            }
            catch (Exception e)
            {
                // Errors after parsing are logged only. Unlike parse errors, they leave the
                // service state untouched.
                Log.Error(e, "[{Device}] EliteStatusSquareBike processing error: {Data}", characteristic.ToLogObject(),
                    response.Data?.ToHexString());
            }
        }

        private void SquareButtonsSubscribed(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse response)
        {
            if (response.IsSuccess)
            {
                if (Debug)
                {
                    Log.Debug("[{Device}] EliteStatusButtonsBike subscribed successfully", characteristic.ToLogObject());
                }
                // Only this flag lets CheckState count the buttons characteristic as ready.
                squareButtonsSubscribed = true;
            }
            else
            {
                Log.Error("[{Device}] Failed to subscribe to EliteStatusButtonsBike", characteristic.ToLogObject());
                State = ServiceState.Failed;
            }

            CheckAndSetState();
        }

        private void SquareButtonsRead(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            try
            {
                // The constructor throws unless the data has at least 11 bytes and page 0, so both
                // cases land in the catch below.
                var buttonsValue = new EliteSquareButtonEventsValue(response.Data);
                // Subscribers get all twenty events, released ones included, not just the buttons
                // that changed.
                SquareButtonsUpdated?.Invoke(buttonsValue.ButtonEvents);
                InvokeCharacteristicChanged(buttonsValue);
                
                if (Debug)
                {
                    var pressedButtons = buttonsValue.ButtonEvents
                        .Where(e => e.IsPressed)
                        .Select(e => e.ButtonNumber);
                    
                    Log.Debug("[{Device}] Buttons: {Count} events, pressed=[{Buttons}]", 
                        characteristic.ToLogObject(),
                        buttonsValue.ButtonEvents.Count, 
                        string.Join(",", pressedButtons));
                }
            }
            catch (Exception e)
            {
                // This catch also receives exceptions thrown by SquareButtonsUpdated handlers, and
                // those fail the service as well.
                Log.Error(e, "[{Device}] EliteStatusButtonsBike parse error: {Data}", characteristic.ToLogObject(), response.Data.ToHexString());
                State = ServiceState.Failed;
            }
        }

        /// <summary>
        /// A missing characteristic counts as satisfied. With the status found and subscribed and
        /// no buttons characteristic, the service is ready.
        /// </summary>
        protected override bool CheckState()
        {
            bool statusOk = squareStatusCharacteristic == null || squareStatusSubscribed;
            bool buttonsOk = squareButtonsCharacteristic == null || squareButtonsSubscribed;
            return statusOk && buttonsOk;
        }
    }
}
