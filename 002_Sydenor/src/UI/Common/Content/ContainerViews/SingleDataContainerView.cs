/*
 * View for a single data container that keeps itself current: a SingleContainerLoader added at
 * initialization reloads by address, and each reloaded container is bound again through Set.
 * Container-updated messages for matching addresses merge their parameters into the current
 * address and trigger a reload, pointing the loader at the new address first when the parameters
 * differ.
 */
using System;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.Messages;
using Sydenor.Backend.ContentProvider.Model;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Content.ContainerViews
{
    public abstract class SingleDataContainerView<TContainer> : DataContainerView<TContainer>, Caliburn.Micro.IHandle<ContainerUpdatedMessage>
        where TContainer : IDataContentContainer<IContentData>
    {
        protected SingleContainerLoader reloader;

        #region View initialization

        protected override void Initialize()
        {
            base.Initialize();

            reloader = this.AddComponent<SingleContainerLoader>();
            // Reloaded containers go through the same type check as Init, so a container of the
            // wrong type throws.
            reloader.Reloaded += container => UpdateContentData(container);
        }

        #endregion

        #region ContainerView functions

        public override void Init(IContentContainer container)
        {
            if (container is null)
            {
                throw new ArgumentNullException(nameof(container));
            }
            
            if (container is TContainer containerOfType)
            {
                Set(containerOfType);
            }
            else
            {
                throw new ArgumentException($"Attempting to set container of type {container.GetType()} to {GetType()}."
                    + $"Container must be of type {typeof(TContainer)}.");
            }
        }

        public override void Reload()
        {
            reloader.HandleContainerUpdateMessage(false);
        }

        #endregion

        protected override void Set(TContainer container)
        {
            // Every Set, reloads included, re-initializes the loader with the container's address
            // before populating and raising the state change.
            base.Set(container);
            reloader.Init(ContentContainer.Address);
            Populate();
            OnStateChanged(State);
        }

        private void UpdateContentData(IContentContainer container)
        {
            if (container is null)
            {
                throw new ArgumentNullException(nameof(container));
            }
            
            if (container is TContainer containerOfType)
            {
                Set(containerOfType);
            }
            else
            {
                throw new ArgumentException($"{GetType()} got updated with wrong container {container.GetType()}!");
            }
        }

        protected virtual void Populate()
        {
            // Populating hides any error overlay, requests a layout pass and asks the owner to
            // refresh navigation.
            ShowErrorView(false);
            NeedsLayoutChildren = true;
            NeedsNavigationUpdate?.Invoke();
        }

        #region Message Reciever

        void Caliburn.Micro.IHandle<ContainerUpdatedMessage>.Handle(ContainerUpdatedMessage message)
        {
            // Only messages whose address lies under the current one are handled; ContentContainer
            // must already be set when a message arrives.
            if (!message.Address.IsSubAddressOf(ContentContainer.Address))
            {
                return;
            }

            var currentAddress = ContentContainer.Address;
            var newAddress = currentAddress.WithUpdatedParameters(message.Address.Parameters);
            // Parameters from the message are merged onto the current address; the loader is
            // re-pointed only when that merge changes them.
            var changed = !newAddress.Parameters.Equals(currentAddress.Parameters);
            
            if (changed)
            {
                //reload
                reloader.Init(newAddress);
            }

            if (Debug)
            {
                log.Debug("Updating {what} of address {addr}. ParamsChanged={changed}", GetType().Name, (changed ? newAddress : currentAddress), changed);
            }

            reloader.HandleContainerUpdateMessage(true);
        }

        #endregion
    }
}
