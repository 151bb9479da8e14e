/*
 * Base for leaf containers that pair an address with a single data item of type T, given at
 * construction or set once later.
 */
using System;
using Sydenor.Backend.ContentProvider.Model;

namespace Sydenor.Backend.ContentProvider.Container
{
    public abstract class BaseDataContentContainer<T> : IDataContentContainer<T> 
        where T : IContentData
    {
        public T Data { get; private set; }
        public IAddressable Address { get; }

        protected BaseDataContentContainer(IAddressable address, T data)
        {
            Address = address;
            Data = data;
        }

        public void SetData(T data)
        {
            // Data is write-once: once it is non-null it cannot be replaced, while SetData(null)
            // leaves it settable.
            if (Data != null)
                throw new InvalidOperationException("The data cannot be re-set since once initialized.");
            
            Data = data;
        }
    }
}
