// Stand-in for the maker's BFF model (namespace ArApp.Bff.Model.Response.UserStatistics): DTOs read from the BFF's JSON, members as the app uses them.
using System;
using System.Collections.Generic;

namespace ArApp.Bff.Model.Response.UserStatistics
{
    public class UserStatisticsContractData
    {
        public List<UserStatisticsItemContractData> Last30Days { get; set; }
        public List<UserStatisticsItemContractData> Last7Days { get; set; }
        public List<UserStatisticsItemContractData> Lifetime { get; set; }
    }
    public class UserStatisticsItemContractData
    {
        public string IconUrl { get; set; }
        public string Title { get; set; }
        public StatisticType Type { get; set; }
        public float Value { get; set; }
    }
    public enum StatisticType { Distance, Elevation, Time, Energy, Calories, Power, Speed, Cadence }
}
