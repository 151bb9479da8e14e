using System;
using Sydenor.Backend.Device.Ant.Common;

namespace Sydenor.Backend.Device.Ant.BikePower
{
    /// <summary>
    /// Bike power page numbers; each value is the hex number in its name.
    /// </summary>
    public enum BikePowerPage : byte
    {
        Calibration0x01 = 0x01,
        CtfMainData0x20 = 0x20
    }

    /// <summary>
    /// Calibration id in byte 1 of a calibration page.
    /// </summary>
    public enum CalibrationPageId : byte
    {
        CtfPowerSensorDefinedMessage0X10 = 0x10
    }

    public abstract class BaseBikePowerPageValue : BaseAntPlusPageValue
    {
        protected BaseBikePowerPageValue(byte[] data) : base(data)
        {
        }

        /// <summary>
        /// Lets a subclass reject a page of another number, so a wrong reader fails fast.
        /// </summary>
        protected void CheckPage(BikePowerPage page)
        {
            if (PageNumber != (byte)page)
            {
                throw new ArgumentException($"Mismatching page reader used, page: {PageNumber}, should be: {page}");
            }
        }
    }

    public abstract class BaseCalibrationMainDataPageValue : BaseBikePowerPageValue
    {
        public CalibrationPageId CalibrationPageId { get; }

        protected BaseCalibrationMainDataPageValue(byte[] data) : base(data)
        {
            CheckPage(BikePowerPage.Calibration0x01);
            CalibrationPageId = (CalibrationPageId)data[1];
        }

        protected void CheckCalibrationPage(CalibrationPageId id)
        {
            if (CalibrationPageId != id)
            {
                throw new ArgumentException($"Mismatching calibration page reader used, calibration id: {CalibrationPageId}, should be: {id}");
            }
        }
    }
}
