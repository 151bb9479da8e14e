/*
 * Read view of a rider for multiplayer: identity, profile and avatar data, plus live distance,
 * speed and attribute values. RouteDistance and ReconnectedToEvent are the only two members with
 * setters, so they are the only ones callers can change through this interface.
 */
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.User;
using UnityEngine;

namespace Sydenor.Backend.Multiplayer
{
    public interface IMultiplayerRider
    {
        string FirebaseUid { get; }
        string Username { get; }
        UserGender Gender { get; }
        Color UserColor { get; }
        double Weight { get; }
        string AvatarUrl { get; }
        double Ftp { get; }
        string CountryCode { get; }
        string Team { get; }
        UserAvatarSetup AvatarSetup { get; }
        double RouteDistance { get; set; }
        double Distance { get; }
        double Speed { get; }
        double GetCurrentValue(SydenorAttribute attribute);
        bool IsAtFinish { get; }
        bool ReconnectedToEvent { get; set; }
    }
}
