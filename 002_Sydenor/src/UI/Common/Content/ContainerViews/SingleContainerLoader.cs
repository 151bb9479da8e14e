/*
 * Loads the data container at one address through the content provider and reports it through
 * Reloaded. Init stores the address. HandleContainerUpdateMessage reloads at once while the game
 * object is active in the hierarchy, or otherwise marks a reload for OnEnable. Each reload cancels
 * the running one and starts a new task. Update polls that task every frame, so Reloaded is raised
 * from Update once the task ends.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Threading;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.Model;
using Caliburn.Micro;
using Sydenor.Backend.ContentProvider.Exceptions;
using Unity.VisualScripting;
using UnityEngine;

namespace Sydenor.UI.Common.Content.ContainerViews
{
    public class SingleContainerLoader : MonoBehaviourWithLog
    {
        private Task<IDataContentContainer<IContentData>> currentLoadingTask;
        private CancellationTokenSource cts;
        
        private readonly IContentProvider contentProvider = IoC.Get<IContentProvider>(); 
        
        private IAddressable address;
        
        /// <summary>
        /// Set when an update arrives while inactive, so one reload runs on the next OnEnable
        /// however many updates arrived.
        /// </summary>
        private bool contentChangedFlag;

        /// <summary>
        /// Invoked only with a non-null result; cancelled, destroyed, faulted and non-data loads
        /// never reach it.
        /// </summary>
        public Action<IDataContentContainer<IContentData>> Reloaded;
        
        
        public void Init(IAddressable newAddress) => address = newAddress;

        /// <summary>
        /// Does nothing before Init has given an address.
        /// </summary>
        public void HandleContainerUpdateMessage(bool skipCache = false)
        {
            if (address == null)
            {
                return;
            }

            address.WithCacheOmit(skipCache);
            
            if (gameObject.activeInHierarchy)
            {
                Reload();
            }
            else
            {
                contentChangedFlag = true;
            }
        }

        private void OnEnable()
        {
            if (contentChangedFlag)
            {
                contentChangedFlag = false;
                Reload();
            }
        }

        private void OnDestroy()
        {
            // A load still running when the component is destroyed is cancelled and dropped, so
            // Update never handles it.
            if (currentLoadingTask != null)
            {
                cts.Cancel();
                currentLoadingTask.AsyncCall("OnDestroy");
                currentLoadingTask = null;
            }
        }

        private void Reload()
        {
            if (currentLoadingTask != null)
            {
                // The running load is cancelled and dropped before a new token source replaces
                // cts, so only the newest task's result is ever handled.
                cts.Cancel();
                currentLoadingTask.AsyncCall("Reload");
                currentLoadingTask = null;
            }

            cts = new CancellationTokenSource();

            currentLoadingTask = LoadContainersAsync(cts.Token);
        }

        private async Task<IDataContentContainer<IContentData>> LoadContainersAsync(CancellationToken ct = default)
        {
            IContentContainer container = await contentProvider.GetContentContainerAsync(address, true, ct);
            
            // A load that was cancelled, or that finished after the component was destroyed,
            // yields null, so Update raises nothing for it.
            if (ct.IsCancellationRequested || this.IsDestroyed)
            {
                return null;
            }
            
            // A container that is not an IDataContentContainer of IContentData is treated like no
            // result.
            if (container is IDataContentContainer<IContentData> dataContainer)
            {
                return dataContainer;
            }

            return null;
        }

        private void Update()
        {
            if (currentLoadingTask == null)
            {
                return;
            }

            // A completed task is handled once and then cleared.
            if (currentLoadingTask.IsCompleted)
            {
                if (currentLoadingTask.IsCompletedSuccessfully)
                {
                    if (currentLoadingTask.Result != null)
                    {
                        Reloaded?.Invoke(currentLoadingTask.Result);
                    }
                }
                else if (currentLoadingTask.IsFaulted)
                {
                    // A ContentProviderException among the inner exceptions is preferred for the
                    // log; otherwise the first inner exception is used.
                    Exception exception = currentLoadingTask.Exception?.InnerExceptions.OfType<ContentProviderException>().FirstOrDefault() 
                                          ?? currentLoadingTask.Exception?.InnerExceptions.FirstOrDefault();
                    
                        log.Error(exception, $"Failed to load single container [{gameObject.name}]\n{exception}");
                }
                else
                {
                    // Only a task that ended cancelled reaches this branch.
                    log.Warn("Failed to load single container, task is neither successful nor failed!");
                }

                currentLoadingTask = null;
            }
        }
    }
}
