/*
 * Loads a composite content container for a UI object and appends further pages to it, reporting
 * results through OnLoaded and failures through OnError. Init starts from either a ready container
 * or an address, LazyReload holds a reload back until the object is active, and LoadMore fetches
 * more child containers once the first load is Ready. The async methods only produce a LoadResult;
 * Update polls the pending task every frame and applies its result. Every new load first cancels
 * and detaches the previous task through AbortLoadingTask, so at most one task is ever applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.Exceptions;
using Sydenor.Backend.ContentProvider.LoadMore;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Threading;
using Object = UnityEngine.Object;

namespace Sydenor.UI.Common.Content.ContainerViews
{
    public class CompositeContainerDataLoader : MonoBehaviourWithLog
    {
        /// <summary>
        /// Resolved from the IoC container in the field initializer, so it runs when the instance
        /// is constructed, before any Unity callback.
        /// </summary>
        private readonly IContentProvider contentProvider = Caliburn.Micro.IoC.Get<IContentProvider>();

        /// <summary>
        /// Task polled by Update; null means nothing is pending, and AbortLoadingTask clears it so
        /// a cancelled task's result is never applied.
        /// </summary>
        private Task<LoadResult> currentLoadingTask;
        private CancellationTokenSource cts;

        /// <summary>
        /// Set when LazyReload arrives while the object is inactive; OnEnable consumes it and
        /// reloads once.
        /// </summary>
        private bool contentChangedFlag;

        public System.Action OnError;
        /// <summary>
        /// The bool is true when the call reports appended load-more data and false for a full
        /// container load.
        /// </summary>
        public System.Action<ICompositeContentContainer, bool> OnLoaded;

        public ICompositeContentContainer Container { get; private set; }
        public IAddressable Address { get; private set; }
        public DataLoadState State { get; private set; }

        private void OnEnable()
        {
            if (contentChangedFlag)
            {
                contentChangedFlag = false;
                HandleContentChanged();
            }
        }

        private void Update()
        {
            // Polling stops in the Error state, so a failed task stays referenced but is not
            // reported again.
            if (State == DataLoadState.Error || State == DataLoadState.Initializing || currentLoadingTask == null)
            {
                return;
            }

            if (currentLoadingTask.IsCompleted)
            {
                if (currentLoadingTask.IsCompletedSuccessfully)
                {
                    // A load that stopped early returns the default LoadResult, whose Container
                    // and AdditionalData are both null, so neither branch below changes the
                    // container.
                    var result = currentLoadingTask.Result;
                    bool loadMoreResult = false;

                    if (result.Container != null)
                    {
                        Container = result.Container;
                    }
                    else if (result.AdditionalData != null)
                    {
                        loadMoreResult = true;
                        Container.AddContainers(result.AdditionalData);
                        if (result.StopLoadMore)
                        {
                            Container.DisableLoadMore();
                        }
                    }

                    // State becomes Ready before OnLoaded runs, so a handler may call LoadMore at
                    // once.
                    State = DataLoadState.Ready;
                    currentLoadingTask = null;
                    OnLoaded?.Invoke(Container, loadMoreResult);
                }
                else if (currentLoadingTask.IsFaulted)
                {
                    // Prefers the first ContentProviderException among the aggregated inner
                    // exceptions, falling back to the first inner exception of any type.
                    var ex = currentLoadingTask.Exception?.InnerExceptions.OfType<ContentProviderException>().FirstOrDefault()
                             ?? currentLoadingTask.Exception?.InnerExceptions.FirstOrDefault();

                    OnErrorCallback("The data loading task failed!", ex);
                }
                else
                {
                    // Reached when the task ended cancelled, for example when an
                    // OperationCanceledException escapes the provider call.
                    OnErrorCallback("Unexpected state of the task, completed but not succeeded nor failed");
                }
            }
        }

        private void OnDestroy() => AbortLoadingTask();

        public void LazyReload(IAddressable address)
        {
            // A null address is ignored and leaves the current Address and state untouched.
            if (address == null)
            {
                return;
            }

            Address = address;
            if (gameObject.activeInHierarchy)
            {
                HandleContentChanged();
            }
            else
            {
                contentChangedFlag = true;
            }
        }

        public void Init(ICompositeContentContainer container)
        {
            AbortLoadingTask();
            Container = container;
            if (container == null)
            {
                State = DataLoadState.Empty;
                return;
            }

            // do not copy because the addressable could be changed with parameters
            Address = container.Address;

            // An already populated container is reported synchronously as Ready and no task is
            // started.
            if (container.ContainersSet)
            {
                State = DataLoadState.Ready;
                OnLoaded?.Invoke(container, false);
            }
            else
            {
                LoadCompositeContainer(Address);
            }
        }

        public void Init(IAddressable address)
        {
            AbortLoadingTask();
            // Clearing Container first means LoadCompositeContainer skips its faulted-container
            // check.
            Container = null;
            if (address == null)
            {
                State = DataLoadState.Empty;
                return;
            }

            Address = address;
            State = DataLoadState.Loading;
            LoadCompositeContainer(address);
        }

        public void LoadMore(ILoadMoreContext loadMoreContext)
        {
            // Paging needs a finished initial load; while a load runs, State is Loading or
            // LoadingMore and the call is rejected.
            if (Container == null || State != DataLoadState.Ready)
            {
                log.Error("The load more function is not possible before the first initial default load.");
                return;
            }

            if (!Container.CanLoadMore)
            {
                log.Error("The load more function is not possible for this container (anymore?).");
                return;
            }

            AbortLoadingTask();
            cts = new CancellationTokenSource();
            currentLoadingTask = LoadMoreAsync(loadMoreContext, cts.Token);
            State = DataLoadState.LoadingMore;
        }

        private async Task<LoadResult> LoadMoreAsync(ILoadMoreContext loadMoreContext, CancellationToken ct = default)
        {
            IReadOnlyList<IContentContainer> additionalData = await contentProvider.LoadMoreAsync(Address, loadMoreContext, ct);
            // Returns the default result when cancelled, or when the component compares equal to
            // null after the await, as Unity objects do once destroyed.
            if (ct.IsCancellationRequested || this == null)
            {
                return default;
            }

            // StopLoadMore is true when the provider returned null, or when a range context got
            // fewer items than its Limit: with Limit 20, 12 items stop paging and 20 keep it on. A
            // null result still appends an empty list.
            var result = new LoadResult
            {
                AdditionalData = additionalData?.ToList() ?? new List<IContentContainer>(),
                StopLoadMore = additionalData is null ||
                                    loadMoreContext is RangeLoadMoreContext range &&
                                    additionalData.Count < range.Limit,
            };

            return result;
        }

        private void LoadCompositeContainer(IAddressable address)
        {
            // A container that is already faulted goes straight to the error path without
            // contacting the provider.
            if (Container != null && Container.IsFaulted)
            {
                OnErrorCallback("The data loading task failed!", Container.FaultException);
                return;
            }

            cts = new CancellationTokenSource();
            currentLoadingTask = LoadContentContainersAsync(address, cts.Token);
            State = DataLoadState.Loading;
        }

        private async Task<LoadResult> LoadContentContainersAsync(IAddressable address, CancellationToken ct = default)
        {
            IContentContainer container = null;
            try
            {
                container = await contentProvider.GetContentContainerAsync(address, true, ct);
            }
            catch (FailedToLoadContentException ex)
            {
                // Only a load failure caused by cancellation is swallowed; any other cause
                // propagates and faults the task.
                if (ex.InnerException is not OperationCanceledException)
                {
                    throw;
                }
            }

            if (ct.IsCancellationRequested || this == null)
            {
                return default;
            }

            // A null container, left when a cancellation failure was swallowed but this token is
            // not cancelled, also fails this check.
            if (container is not ICompositeContentContainer compositeContentContainer)
            {
                throw new ArgumentException($"The container has to be composite container! Addr: {address}");
            }

            if (compositeContentContainer.IsFaulted)
            {
                throw new FailedToLoadContentException(contentProvider, address, $"The container has failed to force load! Addr: {address}");
            }

            var result = new LoadResult
            {
                Container = compositeContentContainer,
            };
            return result;
        }

        private void HandleContentChanged()
        {
            AbortLoadingTask();
            LoadCompositeContainer(Address);
        }

        private void OnErrorCallback(string error, Exception ex = null)
        {
            if (ex != null)
            {
                // When a ContentProviderException wraps a cause, the cause is logged together with
                // the wrapper's message.
                var containerException = ex as ContentProviderException;
                if (containerException is { InnerException: not null })
                {
                    log.Warn(containerException.InnerException, "Container [{Name}] data load has failed! E: [{Err}]", gameObject.name, containerException.Message);
                }
                else
                {
                    log.Warn(ex, "Container [{Name}] data load has failed! E: [{Err}]", gameObject.name, ex.Message);
                }
            }
            else
            {
                log.Warn("Container [{Name}] data load has failed! E: [{Err}], state {State}, {Address}", gameObject.name, error, State, Container?.Address);
            }

            // Error stops Update from polling until a later load sets a new state.
            State = DataLoadState.Error;
            OnError?.Invoke();
        }

        private void AbortLoadingTask()
        {
            if (currentLoadingTask != null)
            {
                // Cancellation is cooperative, so the task may still finish; it is detached rather
                // than awaited.
                cts.Cancel();
                // A later failure of the detached task is only logged as a warning and never
                // reaches OnError.
                currentLoadingTask.AsyncCall(exception => log.Warn(exception, "The aborted task failed"));
                currentLoadingTask = null;
            }
        }

        /// <summary>
        /// Its default value, with every member null or false, is what loads return when they stop
        /// early.
        /// </summary>
        private struct LoadResult
        {
            public ICompositeContentContainer Container { get; set; }
            public List<IContentContainer> AdditionalData { get; set; }
            public bool StopLoadMore { get; set; }
        }
    }
}
