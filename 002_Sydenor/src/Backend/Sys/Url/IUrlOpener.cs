/*
 * Opens a given action URL asynchronously.
 */
using System.Threading.Tasks;

namespace Sydenor.Backend.Sys.Url
{
    public interface IUrlOpener
    {
        Task OpenUrlAsync(string actionUrl);
    }
}
