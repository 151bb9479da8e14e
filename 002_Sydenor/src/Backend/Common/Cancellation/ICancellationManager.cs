using System;

namespace Sydenor.Backend.Common.Cancellation
{
    /// <summary>
    /// Manager of cancellation tokens.
    /// Ensures that there are available cancellation tokens in all initiated cases.
    /// When <see cref="CancelAllOperations"/> method is called it asynchronously cancel all ongoing operation or processes.
    /// </summary>
    public interface ICancellationManager : ICancellationTokenProvider, IDisposable
    {
        /// <summary>
        /// Cancel all scheduled operation
        /// </summary>
        void CancelAllOperations();

        /// <summary>
        /// Cancel all user operations.
        /// </summary>
        void CancelAllUserOperation();

        /// <summary>
        /// Cancel all scheduled and user operation asynchronously.
        /// </summary>
        void CancelAll();

        /// <summary>
        /// Cancels child token sources in the manager created for the purpose of tracking channels.
        /// Does not dispose the parent cancellation token source.
        /// </summary>
        /// <param name="id">Id of the custom token source</param>
        /// <param name="reinit">If reinit is true, reinits the cancellation token to be available again after the reset</param>
        void CancelCustomChildUserToken(string id, bool reinit = false);

        /// <summary>
        /// Cancels child token sources in the manager created for the purpose of tracking channels.
        /// Does not dispose the parent cancellation token source.
        /// </summary>
        /// <param name="id">Id of the custom token source</param>
        /// <param name="reinit">If reinit is true, reinits the cancellation token to be available again after the reset</param>
        void CancelCustomChildOperationToken(string id, bool reinit = false);

        /// <summary>
        /// Cancels child token sources in the manager created for the purpose of tracking channels.
        /// Does not dispose the parent cancellation token source.
        /// </summary>
        /// <param name="id">Id of the custom token source</param>
        /// <param name="reinit">If reinit is true, reinits the cancellation token to be available again after the reset</param>
        void CancelCustomChildRootToken(string id, bool reinit = false);

        /// <summary>
        /// Initiate new user cancellation token source and destroy the current instance.
        /// </summary>
        void UserInit();
    }
}
