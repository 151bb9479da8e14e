using System.Threading;

namespace Sydenor.Backend.Common.Cancellation
{
    /// <summary>
    /// Provider of the cancellation tokens.
    /// </summary>
    public interface ICancellationTokenProvider
    {
        /// <summary>
        /// The cancellation token associated with the ongoing operation.
        /// </summary>
        CancellationToken GetOperationToken();

        /// <summary>
        /// The cancellation token associated with the ongoing user operation.
        /// </summary>
        CancellationToken GetUserOperationToken();

        /// <summary>
        /// Gets general token that is passed to all ongoing operations and processes.
        /// </summary>
        CancellationToken GetRootToken();

        /// <summary>
        /// Gets user operation child token by its identifier.
        /// Can be used to track custom operation scenarios such as multiple queries or loops.
        /// </summary>
        /// <param name="id">Identifier of the operation sub token.</param> 
        CancellationToken GetCustomChildUserOperationToken(string id);

        /// <summary>
        /// Gets operation child token by its identifier.
        /// Can be used to track custom operation scenarios such as multiple queries or loops.
        /// </summary>
        /// <param name="id">Identifier of the operation sub token.</param> 
        CancellationToken GetCustomChildOperationToken(string id);

        /// <summary>
        /// Gets child token by its identifier. Can be used to track custom operation scenarios such as multiple queries or loops.
        /// </summary>
        /// <param name="id">Identifier of the child token.</param> 
        CancellationToken GetCustomChildRootToken(string id);
    }
}
