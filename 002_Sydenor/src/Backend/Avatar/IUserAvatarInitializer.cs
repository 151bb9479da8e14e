using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Avatar
{
    /// <summary>
    /// Initializer for User Avatar data.
    /// Makes sure, that all data is loaded and cached.
    /// </summary>
    public interface IUserAvatarInitializer
    {
        /// <summary>
        /// Must complete before the avatar managers are queried; the result reports whether loading
        /// succeeded.
        /// </summary>
        Task<bool> Init(CancellationToken ct);
        /// <summary>
        /// Read only after Init has returned true.
        /// </summary>
        string AssetBundleUrl { get; }
    }
}
