/*
 * Every type stored in an IObjectPool must provide this Reset method.
 */
namespace Sydenor.PeldaRia.Scripts.Common
{
    public interface IObjectPoolItem
    {
        void Reset();
    }
}
