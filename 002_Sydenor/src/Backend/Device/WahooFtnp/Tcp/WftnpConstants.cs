namespace Sydenor.Backend.Device.WahooFtnp.Tcp
{
    public static class WftnpConstants
    {
        /// <summary>
        /// Every message header carries this value; a device that gets another one replies with
        /// UnknownProtocolVersion.
        /// </summary>
        public const byte Version = 1;//The version of the protocol. Must be 1 for all versions of the protocol

        public const int HeaderSize = 6;//The total number of bytes for the header
            
        public const int UuidSize = 16;//The size of an UUID in bytes
            
        public const int MaxDataLength = 4096; //The maximum length of the Data field

        public const int CharacteristicPropertyBlockSize = 1;

        /// <summary>
        /// A characteristic block is a 16-byte UUID followed by one property byte, so each block
        /// takes 17 bytes.
        /// </summary>
        public const int CharacteristicBlockSize = UuidSize + CharacteristicPropertyBlockSize;
            
        /// <summary>
        /// Use this to calculate the whole service id 
        /// </summary>
        public const string WftnpBleServiceUuidTemplate = "0000{0}-0000-1000-8000-00805f9b34fb";
    } 
}
