/*
 * Supplies a Snowplow Subject, raises SubjectChanged, and takes user registration and
 * unregistration calls.
 */
using System;
using PeldaRia.Analytics.Model;
using SnowplowTracker;

namespace PeldaRia.Analytics.Snowplow
{
    public interface ISnowplowUserSubjectFactory
    {
        Subject GetSubject();
        event EventHandler SubjectChanged;

        void RegisterUser(SubjectSetupData user);
        void UnregisterUser();
    }
}
