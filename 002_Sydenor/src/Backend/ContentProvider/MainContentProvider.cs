/*
 * Routes content requests across registered sub-providers: each request tries the providers in the
 * set's enumeration order, and the first one that does not throw
 * ContentAddressNotSupportedException supplies the result. Initialization runs every provider's
 * initializer concurrently and succeeds only if all of them succeed; MandatoryDataInit stores that
 * outcome. Composite containers are completed recursively, and unset children are loaded when they
 * preload or a forced load is requested. Container load errors other than an unsupported address
 * or cancellation are wrapped in FailedToLoadContentException, together with a summary of any API
 * error details.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArApp.Bff.Client.Model.Exceptions;
using ArApp.Bff.Model.Response;
using NLog;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.Exceptions;
using Sydenor.Backend.ContentProvider.LoadMore;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Http.RequestManager.Exceptions;

namespace Sydenor.Backend.ContentProvider
{
    /// <summary>
    /// Main content provider of the app used to accumulate different type of sub-providers which
    /// specialize on specific content type. Main provider decides which sub-provider should handle 
    /// content request for the given address.
    /// </summary>
    public sealed class MainContentProvider : IContentProvider, IUserMandatoryDataLoader
    {   
        /// <summary>
        /// Needs both the app setting and NLog's debug level, and is evaluated again on every
        /// access.
        /// </summary>
        private static bool   DebugLog                      => Settings.AppConfig.DebugLog.DebugContentProviders && Log.IsDebugEnabled;
        private static readonly ILogger Log                  = global::PeldaRia.Logging.SydenorLogger.GetLogger();
        public                  bool    MandatoryDataReady { get; private set; }

        /// <summary>
        /// A HashSet, so adding a provider already in the set has no effect, and its enumeration
        /// order need not match registration order.
        /// </summary>
        public HashSet<IContentProvider> RegisteredContentProviders { get; } = new HashSet<IContentProvider>();

        public async Task<bool> InitializeContentProvider(System.Threading.CancellationToken ct = default)
        {
            // Select is lazy, so the initializers start only when Task.WhenAll enumerates them
            // inside the try, which also catches a provider that throws synchronously.
            var tasks = RegisteredContentProviders.Select(p => p.InitializeContentProvider(ct));
            try
            {
                // With no providers, WhenAll yields an empty array and All returns true.
                var results = await Task.WhenAll(tasks);
                return results.All(r => r);
            }
            catch (Exception e)
            {
                // If any initializer fails, the awaited exception is logged and the whole
                // initialization reports false instead of propagating.
                Log.Warn(e, "Failed to initialize content providers!");
                return false;
            }
            
        }

        public async Task<bool> MandatoryDataInit(System.Threading.CancellationToken ct)
        {
            var isReady          = await InitializeContentProvider(ct);
            // Overwritten on every call, including with false after a failed retry.
            MandatoryDataReady = isReady;
            return isReady;
        }

        public void RegisterContentProvider(IContentProvider contentProvider)
        {
            // Any MainContentProvider, this one or another, is refused so that routing cannot loop
            // back into a router.
            if (contentProvider is MainContentProvider)
            {
                throw new ArgumentException("The type of the given content provider is not permitted!",
                    nameof(contentProvider));
            }

            RegisteredContentProviders.Add(contentProvider);
        }

        public async Task<IReadOnlyList<IContentContainer>> LoadMoreAsync(IAddressable        address, ILoadMoreContext loadMore,
                                                                          System.Threading.CancellationToken ct = default)
        {
            // Returns the first result from a provider that accepts the address; any exception
            // other than an unsupported address propagates unwrapped, unlike in
            // GetContentContainerAsync.
            foreach (var provider in RegisteredContentProviders)
            {
                try
                {
                    var result = await provider.LoadMoreAsync(address, loadMore, ct);
                    // This exception is not caught below, so a null result ends the search instead
                    // of moving on to the next provider.
                    if (result == null)
                    {
                        throw new InvalidOperationException("Provider returned null during load-more content request which is not allowed!" +
                                                            "The provider should throw exception instead. Null values are skipped." +
                                                            $"Provider: {provider.GetType().Name}, Address: {address}");
                    }
                    return result;
                }
                catch (ContentAddressNotSupportedException e)
                {
                    if (DebugLog)
                    {
                        Log.Debug(e, "Unsupported content provider! ex: {Message}", e.Message);
                    }
                }
            }
            
            // Reached when no provider accepted the address, including when none are registered.
            throw new ContentAddressNotSupportedException(this, address);
        }
        
        public async Task<IContentContainer> GetContentContainerAsync(IAddressable address, bool forceLoad = false,
                                                                      System.Threading.CancellationToken ct = default)
        {
            foreach (var registeredProvider in RegisteredContentProviders)
            {
                try
                {
                    var containerTask = registeredProvider.GetContentContainerAsync(address, forceLoad, ct);
                    var container = await containerTask;
                    // Checked after the await, so a provider that ignored the token still returns
                    // nothing for a cancelled request.
                    ct.ThrowIfCancellationRequested();
                    
                    if (container == null)
                    {
                        // Thrown inside the try, so the general catch below wraps it into
                        // FailedToLoadContentException.
                        throw new InvalidOperationException("Provider returned null during content request which is not allowed!" +
                                                            "The provider should throw exception instead. Null values are skipped." +
                                                            $"Provider: {registeredProvider.GetType().Name}, Address: {address}");
                    }

                    if (container is ICompositeContentContainer composite)
                    {
                        // BuildComposite gets no token, so children load without cancellation; the
                        // token is checked again once it finishes.
                        await BuildComposite(composite, forceLoad);
                        ct.ThrowIfCancellationRequested();
                        return composite;
                    }

                    return container;
                }
                catch (ContentAddressNotSupportedException e)
                {
                    // An unsupported address only moves on to the next provider.
                    if (DebugLog)
                    {
                        Log.Debug(e, "Content provider cannot build such container! Addr: {Addr}, ex: {Message}", address, e.Message);
                    }
                }
                catch (OperationCanceledException e)
                {
                    if (DebugLog)
                    {
                        Log.Debug(e, $"Get content operation cancelled for address: {address}");    
                    }
                    // Rethrown as is and never wrapped, so callers can tell cancellation apart
                    // from a load failure.
                    throw;
                }
                catch (Exception e)
                {
                    // Any other failure ends the search at once, and later providers are not
                    // tried.
                    throw new FailedToLoadContentException(this, address,
                        "Content container data load has failed!\n" +
                        $"Provider: {GetType().Name}\n" +
                        $"Address: {address}\n" +
                        $"{ExtractExceptionMessage(e)}", e);
                }
            }

            throw new ContentAddressNotSupportedException(this, address);
        }

        /// <summary>
        /// Walks the parent's children. An unset composite child is loaded through this router only
        /// when forceLoad or its Preload flag is set, and an already set composite child is
        /// descended into. Other children are left as they are.
        /// </summary>
        private async Task BuildComposite(ICompositeContentContainer parent, bool forceLoad)
        {
            // A null child list is treated as empty.
            var children = parent.Containers ?? new List<IContentContainer>();
            foreach (var child in children)
            {
                if (child is ICompositeContentContainer composite && (!composite.ContainersSet))
                {
                    if (forceLoad || composite.Preload)
                    {
                        try
                        {
                            // Loads with forceLoad true, and this nested call runs BuildComposite
                            // on its own result, so every unset descendant below is force-loaded
                            // before the children are copied across.
                            var result = await GetContentContainerAsync(composite.Address, true);
                            if (result is not ICompositeContentContainer resultComposite)
                            {
                                // Not one of the caught types, so it leaves BuildComposite and is
                                // wrapped by the general catch of the calling
                                // GetContentContainerAsync.
                                throw new ArgumentException($"The container has to be composite container! Addr: {composite.Address}");
                            }
                            composite.SetContainers(resultComposite.Containers);
                        }
                        catch (FailedToLoadContentException e)
                        {
                            // A failed child does not abort the parent: it is marked faulted and
                            // the loop continues with the next child.
                            composite.SetAsFaulted(e);
                        }
                        catch (ContentAddressNotSupportedException e)
                        {
                            // An unsupported child address is also recorded as a fault and
                            // wrapped, so a faulted child always holds a
                            // FailedToLoadContentException.
                            composite.SetAsFaulted(new FailedToLoadContentException(this, composite.Address,
                                $"No provider supports the child container address: {composite.Address}", e));
                        }
                    }
                }
                else if (child is ICompositeContentContainer childComposite)
                {
                    await BuildComposite(childComposite, forceLoad);
                }
            }
        }

        private static string ExtractExceptionMessage(Exception ex)
        {
            // The first matching arm wins. A gateway validation error with neither code nor
            // message, which includes a null Error, falls back to status and raw body. One with
            // either shows the gateway error. A BFF error needs both code and message, otherwise
            // the plain message is shown. For example, a response error with status 404 gives
            // "Err: ..., Code: 404, Detail: ...".
            return ex switch
            {
                ApiGatewayValidationException e when e.Error?.Code == null && e.Error?.Message == null => 
                                $"Err: {ex.Message}, Code: {(int)e.HttpStatusCode}, Detail: {e.RawResponseContent}",
                ApiGatewayValidationException gatewayEx => $"Err: {ex.Message}, GtwErr: {gatewayEx.Error}",
                ApiGatewayResponseException responseEx => $"Err: {ex.Message}, Code: {(int)responseEx.HttpStatusCode}, Detail: {responseEx.RawResponseContent}",
                BffApiErrorException { Error: {Code: not null, Message: not null} } e => $"Code: {e.Error.Code}, Err: {e.Error.Message}, TraceId: {e.Error.TraceId}",
                _ => $"Err: {ex.Message}"
            };
        }
    }
}
