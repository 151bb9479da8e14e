/*
 * Wraps user statistics as a cache item with a string key. One constructor builds the item from
 * new settings; the other builds it from an existing item, which the provider uses on refresh and
 * update.
 */
using ArApp.Bff.Model.Response.UserStatistics;

using Sydenor.Backend.Cache;
using Sydenor.Backend.Cache.Model;

namespace Sydenor.Backend.User.Statistics.Cache
{
    public class UserStatisticsCacheItem : BasicCacheItem<SydenorCacheStringKey, UserStatisticsContractData>
    {
        public UserStatisticsCacheItem(SydenorCacheItemSettings<SydenorCacheStringKey> itemSettings,
            UserStatisticsContractData value) : base(itemSettings, value)
        {
        }

        public UserStatisticsCacheItem(ISydenorCacheItem<SydenorCacheStringKey> oldItem,
            UserStatisticsContractData value) : base(oldItem, value)
        {
        }
    }
}
