/*
 * Outcome of sending kudos: sent, blocked by cooldown, not allowed, or failed.
 */
using ArApp.Bff.Model.Requests;
using Sydenor.Backend.Device.RemoteControl;

namespace Sydenor.Backend.Kudos
{
    public enum SendKudosResult
    {
        Success,
        Cooldown,
        NotAllowed,
        Error
    }
}
