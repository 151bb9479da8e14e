/*
 * Base for containers that hold an ordered list of child containers, together with metadata, a
 * fault and a load-more flag. Children arrive through the constructor, SetContainers or
 * AddContainers. SetContainers refuses to replace a list that already has children, so later
 * batches must go through AddContainers, which appends. IsFaulted is derived from the stored
 * exception rather than kept as a separate flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PeldaRia.Utils;

namespace Sydenor.Backend.ContentProvider.Container
{
    public abstract class BaseCompositeContentContainer : ICompositeContentContainer
    {
        private List<IContentContainer> containers;
        public IAddressable Address { get; }
        public IReadOnlyList<IContentContainer> Containers => containers;
        public ContentContainerMetaData MetaData { get; }
        public bool IsFaulted => FaultException != null;
        public Exception FaultException { get; private set; }
        public bool Preload { get; }
        public bool CanLoadMore { get; private set; }
        public bool IsEmpty => containers.IsNullOrEmpty();
        
        protected BaseCompositeContentContainer(
            IAddressable address,
            List<IContentContainer> containers, 
            ContentContainerMetaData metaData, 
            bool preload, 
            bool canLoadMore)
        {
            this.Address = address;
            this.MetaData = metaData;
            this.Preload = preload;
            this.CanLoadMore = canLoadMore;
            this.containers = containers;
        }

        public virtual void SetContainers(IEnumerable<IContentContainer> newContainers)
        {
            // A null or empty list counts as uninitialized, so a container built with an empty
            // list can still be set once; a non-empty one throws.
            if(!Containers.IsNullOrEmpty())
                throw new InvalidOperationException("The containers cannot be set since once initialized.");
            
            containers = newContainers.ToList();
        }

        public void AddContainers(IEnumerable<IContentContainer> additionalContainers)
        {
            // The first batch goes through the virtual SetContainers, so overrides such as the
            // recommendation-id tracking still run. Later batches are appended to the stored list,
            // which the constructor kept without copying, so the caller's list changes too.
            if(Containers.IsNullOrEmpty())
                SetContainers(additionalContainers);
            else
                containers.AddRange(additionalContainers);
        }

        public void SetAsFaulted(Exception e)
        {
            // Children are kept as they are; passing null clears the faulted state because
            // IsFaulted only tests FaultException.
            FaultException = e;
        }

        public void DisableLoadMore()
        {
            CanLoadMore = false;
        }
    }
}
