/*
 * Component kinds; their lowercase names appear as strings in AnalyticsComponentAnalyticValue.
 */
namespace PeldaRia.Analytics.Model
{
    public enum AnalyticsComponentType
    {
        Screen,
        View,
        Rect,
        Tile
    }
}
