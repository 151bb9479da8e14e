/*
 * Single-method contract for types that can clear their cached data.
 */
namespace Sydenor.Backend.Utils
{
    public interface ICachedData
    {
        void ClearCachedData();
    }
}
