/*
 * Exposes named cancel, reset and token-lookup operations over an ICancellationSourceProvider,
 * which holds every token source; this class keeps no token state of its own. Each cancel call
 * picks a definition from CancellationTokenSourceDefinitions, or derives a child definition from
 * one of them by id, then passes it to the provider and logs. Token getters ask the provider for
 * the matching source and hand back only its Token, so callers can observe cancellation but cannot
 * trigger or dispose it. Disposing this object disposes the provider as well.
 */
using System;
using System.Threading;
using Caliburn.Micro;
using PeldaRia.Logging;

namespace Sydenor.Backend.Common.Cancellation
{
    public class CancellationManager : ICancellationManager, ICancellationTokenProvider, IDisposable
    {
        private readonly ICancellationSourceProvider cancellationSourceProvider;
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();
        
        public CancellationManager(ICancellationSourceProvider cancellationSourceProvider)
        {
            // A null argument falls back to resolving the provider from the Caliburn.Micro IoC
            // container.
            this.cancellationSourceProvider = cancellationSourceProvider ?? IoC.Get<ICancellationSourceProvider>();
        }

        public void CancelAllOperations()
        {
            cancellationSourceProvider.Cancel(CancellationTokenSourceDefinitions.OperationTokenDefinition);
            Log.Info("All API operation was canceled");
        }

        public void CancelAllUserOperation()
        {
            cancellationSourceProvider.Cancel(CancellationTokenSourceDefinitions.UserOperationTokenDefinition);
            Log.Info("All user operation was canceled");
        }
        
        public void CancelAll()
        {
            cancellationSourceProvider.Cancel(CancellationTokenSourceDefinitions.RootTokenDefinition);
            Log.Info("All tokens was canceled");
        }

        /// <summary>
        /// The three CancelCustomChild methods differ only in which parent definition the id is
        /// resolved against through GetChildDefinition; reinit is passed through unchanged.
        /// </summary>
        public void CancelCustomChildUserToken(string id, bool reinit = false)
        {
            var rootDefinition = CancellationTokenSourceDefinitions.UserOperationTokenDefinition;
            var childTokenDefinition = rootDefinition.GetChildDefinition(id);
            
            CancelCustomToken(childTokenDefinition, reinit);
            Log.Info("Custom user operation token with id {Id} was canceled", id);
        }

        public void CancelCustomChildOperationToken(string id, bool reinit = false)
        {
            var rootDefinition = CancellationTokenSourceDefinitions.OperationTokenDefinition;
            var childTokenDefinition = rootDefinition.GetChildDefinition(id);
            
            CancelCustomToken(childTokenDefinition, reinit);
            Log.Info("Custom operation token with id {Id} was canceled", id);
        }

        public void CancelCustomChildRootToken(string id, bool reinit = false)
        {
            var rootDefinition = CancellationTokenSourceDefinitions.RootTokenDefinition;
            var childTokenDefinition = rootDefinition.GetChildDefinition(id);
            
            CancelCustomToken(childTokenDefinition, reinit);
            Log.Info("Custom root token with id {Id} was canceled", id);
        }

        /// <summary>
        /// With reinit set, the definition goes to CancelAndDispose, otherwise only to Cancel; the
        /// caller writes its log line in both cases.
        /// </summary>
        private void CancelCustomToken(TokenSourceDefinition tsd, bool reinit)
        {
            if (reinit)
            {
                cancellationSourceProvider.CancelAndDispose(tsd);
            }
            else
            {
                cancellationSourceProvider.Cancel(tsd);
            }
        }

        /// <summary>
        /// Resets user operation tokens.
        /// </summary>
        public void UserInit()
        {
            // Unlike CancelAllUserOperation, this calls the provider's Dispose, not Cancel, for
            // the user operation definition.
            cancellationSourceProvider.Dispose(CancellationTokenSourceDefinitions.UserOperationTokenDefinition);
            Log.Info("All user operation was disposed / restarted");
        }

        #region GetTokens in child container

        /// <summary>
        /// Each getter asks the provider for the source on every call instead of caching it, so a
        /// token taken before a reset keeps referring to the source that existed when it was taken.
        /// </summary>
        public CancellationToken GetOperationToken()
        {
            return cancellationSourceProvider.GetOperationTokenSource().Token;
        }

        public CancellationToken GetUserOperationToken()
        {
            return cancellationSourceProvider.GetUserOperationTokenSource().Token;
        }

        public CancellationToken GetRootToken()
        {
            return cancellationSourceProvider.GetRootTokenSource().Token;
        }

        public CancellationToken GetCustomChildUserOperationToken(string id)
        {
            return cancellationSourceProvider.GetCustomChildUserOperationSource(id).Token;
        }
        
        public CancellationToken GetCustomChildOperationToken(string id)
        {
            return cancellationSourceProvider.GetCustomChildOperationSource(id).Token;
        }

        public CancellationToken GetCustomChildRootToken(string id)
        {
            return cancellationSourceProvider.GetCustomChildRootTokenSource(id).Token;
        }

        #endregion

        /// <summary>
        /// The provider is disposed here whether it was injected or taken from the IoC container,
        /// even if other objects share it.
        /// </summary>
        public void Dispose()
        {
            cancellationSourceProvider?.Dispose();
        }
    }
}
