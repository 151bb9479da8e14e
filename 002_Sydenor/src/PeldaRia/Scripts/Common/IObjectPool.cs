/*
 * Generic disposable pool contract that hands out items, takes them back, and reports a size.
 */
using System;

namespace Sydenor.PeldaRia.Scripts.Common
{
    public interface IObjectPool<T> : IDisposable where T : IObjectPoolItem
    {
        T Get();
        void Return(T item);
        int Size { get; }
    }
}
