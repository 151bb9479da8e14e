/*
 * Contract for containers that own child containers, metadata, a fault state and a load-more flag;
 * BaseCompositeContentContainer implements it.
 */
using System;
using System.Collections.Generic;

namespace Sydenor.Backend.ContentProvider.Container
{
    public interface ICompositeContentContainer : IContentContainer
    {
        IReadOnlyList<IContentContainer> Containers { get; }
        ContentContainerMetaData MetaData { get; }
        bool IsFaulted { get; }
        Exception FaultException { get; }
        bool Preload { get; }
        bool CanLoadMore { get; }
        bool IsEmpty { get; }
        /// <summary>
        /// A default interface member that is true whenever Containers is non-null, so a set but
        /// empty list still counts as set.
        /// </summary>
        bool ContainersSet => Containers != null;

        void SetContainers(IEnumerable<IContentContainer> newContainers);
        void AddContainers(IEnumerable<IContentContainer> additionalContainers);
        void SetAsFaulted(Exception e);

        void DisableLoadMore();
    }
}
