/*
 * Plain data holder for one test rider: identity and display fields, power and cadence sample
 * series, and a route distance.
 */
using Sydenor.Backend.User;
using UnityEngine;

namespace Sydenor.Backend.Route.TestRider
{
    public class TestRiderData
    {
        public string FirebaseUid;
        public string UserName;
        public UserGender Gender;
        public string CountryCode;
        public Color UserColor;
        public TestRiderSamples PowerSamples;
        public TestRiderSamples CadenceSamples;
        public double RouteDistance;
    }
}
