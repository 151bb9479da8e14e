/*
 * Supplies the Snowplow Session and its user id and raises SessionChanged. It also takes
 * backgrounding, start and stop checking, and user unregistration calls.
 */
using System;
using SnowplowTracker;

namespace PeldaRia.Analytics.Snowplow
{
    public interface ISnowplowUserSessionManager
    {
        Session GetSession();
        event EventHandler SessionChanged;

        void UserSessionActivityChanged(bool appOnBackground);
        void StartChecking();
        void StopChecking();

        void UnregisterUser();
        string GetSessionUserId();
    }
}
