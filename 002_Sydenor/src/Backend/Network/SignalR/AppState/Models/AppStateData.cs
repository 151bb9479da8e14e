using System.Text.Json.Serialization;

namespace Sydenor.Backend.Network.SignalR.AppState.Models
{
    /// <summary>
    /// Holds the current state of the application.
    /// </summary>
    public class AppStateData : IAppState
    {
        /// <summary>
        /// Gets the current application state of type <see cref="AppStateType"/>.
        /// </summary>
        /// <value>
        /// The state of the application.
        /// </value>
        [JsonPropertyName("state")]
        public AppStateType State { get; set; } = AppStateType.NoRide;

        #region Generated methods

        /// <summary>
        /// Determines whether the specified <see cref="object" /> is equal to the current <see cref="object" />.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>
        ///   <c>true</c> if the specified object is equal to the current object; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Equality covers only State, so two AppStateData with the same state count as
            // unchanged.
            return obj is AppStateData data &&
                   State == data.State;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            // Consistent with Equals: the hash depends only on State.
            return unchecked(-1745100343 * -1521134295) + State.GetHashCode();
        }

        #endregion

    }
}
