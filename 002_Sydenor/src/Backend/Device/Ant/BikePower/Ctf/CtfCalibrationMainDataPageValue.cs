/*
 * Base class for CTF calibration pages. The constructor rejects any page that is not the CTF power
 * sensor defined message, then reads the message id from byte 2.
 */
namespace Sydenor.Backend.Device.Ant.BikePower.Ctf
{
    public abstract class CtfCalibrationMainDataPageValue : BaseCalibrationMainDataPageValue
    {
        public CtfCalibrationMessageId CtfCalibrationMessageId { get; }

        public CtfCalibrationMainDataPageValue(byte[] data) : base(data)
        {
            CheckCalibrationPage(CalibrationPageId.CtfPowerSensorDefinedMessage0X10);

            CtfCalibrationMessageId = (CtfCalibrationMessageId) global::PeldaRia.Utils.BitConvertHelper.ToUInt8(data, 2);
        }

        /// <summary>
        /// Subclasses call this to throw ArgumentException when a page carries a different
        /// calibration message than the one they decode.
        /// </summary>
        protected void CheckCalibrationMessageId(CtfCalibrationMessageId id)
        {
            if (CtfCalibrationMessageId != id)
            {
                throw new System.ArgumentException(
                    $"Mismatching calibration page reader used, message id: {CtfCalibrationMessageId}, should be: {id}");
            }
        }
    }
}
