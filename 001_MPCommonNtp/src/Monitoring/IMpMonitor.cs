/*
 * An interface that declares no members, so implementing it requires nothing.
 */
namespace MPCommon.Monitoring
{
    public interface IMpMonitor
    {
    }
}
