/*
 * Serves canned JSON for challenge list requests instead of calling the server. The constructor
 * reads each mapped text resource into memory. ShouldMockRequest picks requests whose absolute URI
 * contains a cached path while that path's toggle is on. GenerateResponse wraps the cached text in
 * a 200 JSON response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Sydenor.Backend.Http.RequestManager.DelegationHandler;
using PeldaRia.Utils;
using UnityEngine;

namespace Sydenor.Backend.Challenge.Api
{
    [MockedResponseGenerator]
    public class ChallengeMockGenerator : IMockedResponseGenerator
    {
        /// <summary>
        /// Maps a URL fragment to a Resources path, and requests match when their absolute URI
        /// contains the fragment as a substring.
        /// </summary>
        private readonly Dictionary<string, string> mockedData = new Dictionary<string, string>
        {
            { "/challenges/list", "TestData/Challenge/ChallengeListResponse" },
        };

        private readonly Dictionary<string, string> mockedDataMemory = new Dictionary<string, string>();

        /// <summary>
        /// On by default, and turning it off leaves list requests unmocked.
        /// </summary>
        public bool MockListResponse { get; set; } = true;

        public ChallengeMockGenerator()
        {
            mockedData.ForEach(item =>
            {
                var content = Resources.Load<TextAsset>(item.Value).text;
                // Empty resources stay out of the cache, so their paths are never mocked.
                if (!string.IsNullOrEmpty(content))
                    mockedDataMemory.Add(item.Key, content);
            });
        }

        /// <summary>
        /// Only the list path has a toggle, and any other key reports off.
        /// </summary>
        private bool MockingTurnedOnFor(string mockKey)
        {
            if (mockKey == "/challenges/list")
                return MockListResponse;

            return false;
        }

        public bool ShouldMockRequest(HttpRequestMessage request)
        {
            return mockedDataMemory.Any(mockedUrl => request.RequestUri.AbsoluteUri.Contains(mockedUrl.Key) && MockingTurnedOnFor(mockedUrl.Key));
        }

        public HttpResponseMessage GenerateResponse(HttpRequestMessage request)
        {
            if (!ShouldMockRequest(request))
                throw new ArgumentException($"Request can not be mocked by this generator {GetType()}, Request :{request}", nameof(request));

            // The check above means a matching fragment exists in this map.
            var urlCollection = mockedData.FirstOrDefault(mockedUrl => request.RequestUri.AbsoluteUri.Contains(mockedUrl.Key));

            var mockedResultContent = mockedDataMemory.TryGetValue(urlCollection.Key, out var result)
                ? result
                : null;

            return new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StringContent(mockedResultContent, Encoding.UTF8, "application/json"),
            };
        }
    }
}
