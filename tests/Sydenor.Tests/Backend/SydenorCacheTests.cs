/*
 * Builds a string cache over a counting provider and a hand-set clock, so validity and clean-up
 * are checked without waiting. The provider answers with the key plus its call number, which shows
 * whether a read came from the cache or from a fresh fetch. It can also be switched to fail like a
 * lost connection. The builder creates the provider through the factory callback, which is why the
 * first test captures it inside that lambda.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Cache;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Cache.Provider;
using Sydenor.Backend.Utils.DateTimeHelper;
using Xunit;

namespace Sydenor.Tests.Backend
{
    public class SydenorCacheTests
    {
        private class Clock : ICurrentDateTimeProvider
        {
            /// <summary>
            /// A fixed UTC start; the tests move time only by adding to Now.
            /// </summary>
            public DateTime Now = new DateTime(2026, 1, 1, 12, 0, 0, DateTimeKind.Utc);
            public DateTime GetNow() => Now;
            public long UnixTimeMilliseconds() => new DateTimeOffset(Now).ToUnixTimeMilliseconds();
        }

        private class CountingProvider : SimpleInMemoryCacheItemProvider<SydenorCacheStringKey, string>
        {
            public int Calls;
            public bool Fail;

            public CountingProvider(ICurrentDateTimeProvider clock, SydenorCacheSetup setup) : base(clock, setup)
            {
            }

            protected override Task<string> ResolveInternal(SydenorCacheStringKey id, CancellationToken ct)
            {
                Calls++;
                if (Fail)
                    throw new HttpRequestException("offline");
                // For key "a" the first fetch gives "a-1" and the second gives "a-2".
                return Task.FromResult($"{id.Key}-{Calls}");
            }
        }

        [Fact]
        public async Task ItemIsFetchedAgainAfterItsValidityAndOldValueServesWhenThatFails()
        {
            var clock = new Clock();
            CountingProvider provider = null;
            var cache = new BasicSydenorCacheBuilderFactory(clock)
                .GetStringCacheBuilder<string>("test", setup => provider = new CountingProvider(clock, setup))
                .WithDefaultItemTimeValidity(TimeSpan.FromMinutes(5))
                .WithoutPersisting()
                .Build();

            Assert.Equal("a-1", await cache.GetAsync("a"));
            clock.Now = clock.Now.AddMinutes(4);
            // Four minutes is inside the five-minute validity, so the cached a-1 comes back and
            // the provider has still been called once.
            Assert.Equal("a-1", await cache.GetAsync("a"));
            Assert.Equal(1, provider.Calls);

            clock.Now = clock.Now.AddMinutes(2);
            // Six minutes in, the item is past its validity, and a second fetch gives a-2.
            Assert.Equal("a-2", await cache.GetAsync("a"));

            await cache.InvalidateAsync("a");
            provider.Fail = true;
            // After invalidation a failing fetch falls back to the kept a-2. "b" has no old value,
            // so the HttpRequestException reaches the caller.
            Assert.Equal("a-2", await cache.GetAsync("a"));
            await Assert.ThrowsAsync<HttpRequestException>(() => cache.GetAsync("b"));
        }

        [Fact]
        public async Task CleanUpDropsItemsUnusedTooLong()
        {
            var clock = new Clock();
            var cache = new BasicSydenorCacheBuilderFactory(clock)
                .GetStringCacheBuilder<string>("test", setup => new CountingProvider(clock, setup))
                .WithoutPersisting()
                .Build();

            await cache.GetAsync("a");
            // No validity is set here. "a" was last used 15 days before clean-up and "b" just
            // before it, and only "a" is dropped.
            clock.Now = clock.Now.AddDays(15);
            await cache.GetAsync("b");
            await cache.CleanUpAsync();

            Assert.False(cache.Exist("a"));
            Assert.True(cache.Exist("b"));
        }
    }
}
