/*
 * Serves canned JSON responses for event API requests from Unity text assets, matching a request
 * when its absolute URI contains one of the keys. All assets load into memory in the constructor.
 * ShouldMockRequest also requires the key's switch in MockingTurnedOnFor, and GenerateResponse
 * wraps the stored text in a 200 OK JSON response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using PeldaRia.Utils;
using Sydenor.Backend.Http.RequestManager.DelegationHandler;
using UnityEngine;

namespace Sydenor.Backend.Event.Api
{
    [MockedResponseGenerator]
    public class EventsMockGenerator : IMockedResponseGenerator
    {
        /// <summary>
        /// Keys are substrings of the request URI. A URI containing "/event/999999" also contains
        /// "/event/", so which detail file answers depends on the order these entries are
        /// enumerated.
        /// </summary>
        private readonly Dictionary<string, string> mockedData = new Dictionary<string, string>
        {
            {"offset", "TestData/Event/NextEvents"},
            {"/events?content=0", "TestData/Event/SydenorEvents"},
            {"/events?content=1", "TestData/Event/UpcomingEvents"},
            {"/events?content=2", "TestData/Event/JoinedEvents"},
            {"/events?content=3", "TestData/Event/OngoingEvents"},
            {"/event/999999", "TestData/Event/EventGroupRideDetail"},
            {"/event/", "TestData/Event/EventRaceDetail"},
        };
        
        private readonly Dictionary<string, string> mockedDataMemory = new Dictionary<string, string>();
        
        public EventsMockGenerator()
        {
            mockedData.ForEach(item =>
            {
                string data = Resources.Load<TextAsset>(item.Value).text;
                // Assets with empty text are skipped, so their keys can never match a request.
                if (!string.IsNullOrEmpty(data))
                {
                    mockedDataMemory.Add(item.Key, data);
                }
            });
        }

        public bool ShouldMockRequest(HttpRequestMessage request)
        {
            return mockedDataMemory.Any(mockedUrl => request.RequestUri.AbsoluteUri.Contains(mockedUrl.Key) && MockingTurnedOnFor(mockedUrl.Key));
        }

        public HttpResponseMessage GenerateResponse(HttpRequestMessage request)
        {
            // Guards callers that skip ShouldMockRequest: a request that cannot be mocked throws
            // ArgumentException.
            if (!ShouldMockRequest(request))
            {
                throw new ArgumentException($"Request can not be mocked by this generator {GetType()}, Request :{request}", nameof(request));
            }

            var pair = mockedData.FirstOrDefault(mockedUrl => request.RequestUri.AbsoluteUri.Contains(mockedUrl.Key));

            var content = mockedDataMemory.TryGetValue(pair.Key, out var value) ? value : null;

            return new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StringContent(content, global::System.Text.Encoding.UTF8, "application/json"),
            };
        }

        private static bool MockingTurnedOnFor(string mockKey)
        {
            // Every arm, the default included, yields false, so as written no request is mocked;
            // changing an arm to true turns on that key.
            return mockKey switch
            {
                "/event/" => false,
                "/event/999999" => false,
                "/events?content=0" => false,
                "/events?content=1" => false,
                "/events?content=2" => false,
                "/events?content=3" => false,
                _ => false
            };
        }
    }
}
