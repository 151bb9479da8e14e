/*
 * Describes a view to analytics by Guid id, path string and component type.
 */
using System;
using PeldaRia.Analytics.Model;

namespace PeldaRia.Analytics
{
    public interface IAddressableViewAnalyticsData
    {
        Guid Id { get; }
        string AnalyticPath { get; }
        AnalyticsComponentType AnalyticViewType { get; }
    }
}
