using System.Reflection;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using Sydenor.Backend.UserStatus.Model;

namespace Sydenor.Backend.UserStatus
{
    /// <summary>
    /// Reports what the rider is doing (the activity type and the id of its route, workout or
    /// event) to the server; leaving an activity sets the rider back to online.
    /// </summary>
    public class UserStatusManager
    {
        private readonly IBffUserClient bffUserClient;

        public UserStatusManager(IBffUserClient bffUserClient)
        {
            this.bffUserClient = bffUserClient;
        }

        public Task EnterActivityAsync(UserStatusType type, string dataId)
        {
            return bffUserClient.UpdateUserStatusAsync(ToWireValue(type), dataId);
        }

        public Task ExitActivityAsync()
        {
            return bffUserClient.UpdateUserStatusAsync(ToWireValue(UserStatusType.Online), null);
        }

        private static string ToWireValue(UserStatusType type)
        {
            return typeof(UserStatusType).GetField(type.ToString())?.GetCustomAttribute<EnumMemberAttribute>()?.Value;
        }
    }
}
