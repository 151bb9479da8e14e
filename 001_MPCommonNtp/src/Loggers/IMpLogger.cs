using LiteNetLib;

namespace MPCommon.Loggers
{
    /// <summary>
    /// The shared library's logger; NetDebug.Logger takes it, so it is a LiteNetLib logger.
    /// </summary>
    public interface IMpLogger : INetLogger
    {
    }
}
