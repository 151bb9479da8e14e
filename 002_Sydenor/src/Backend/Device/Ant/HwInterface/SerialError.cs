/*
 * Carries one serial-link error report: the object that raised it, the error code, and whether it
 * is critical. The fields stay public and writable after construction.
 */
namespace Sydenor.Backend.Device.Ant.HwInterface
{
    public class SerialError
    {
        public object sender; //ANTdongle object
        public SerialErrorCode error; //Error type
        public bool isCritical; //if true, this error indicates system cannot proceed and driver has to be restarted

        public SerialError(object sender, SerialErrorCode error, bool isCritical)
        {
            this.sender = sender;
            this.error = error;
            this.isCritical = isCritical;
        }
    }
}
