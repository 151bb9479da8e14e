/*
 * Cache entry that stores one WeeklyGoalsContractData under a string key; both constructors only
 * forward their arguments to BasicCacheItem.
 */
using Sydenor.Backend.Cache;
using Sydenor.Backend.Cache.Model;
using ArApp.Bff.Model.Response;

namespace Sydenor.Backend.WeeklyGoal.Cache
{
    public class WeeklyGoalCacheItem : BasicCacheItem<SydenorCacheStringKey, WeeklyGoalsContractData>
    {
        public WeeklyGoalCacheItem(SydenorCacheItemSettings<SydenorCacheStringKey> itemSettings, WeeklyGoalsContractData value)
            : base(itemSettings, value)
        {
        }

        /// <summary>
        /// Builds from an existing entry and a new value, both passed to the base.
        /// </summary>
        public WeeklyGoalCacheItem(ISydenorCacheItem<SydenorCacheStringKey> oldItem, WeeklyGoalsContractData value)
            : base(oldItem, value)
        {
        }
    }
}
