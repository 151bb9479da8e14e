/*
 * App platforms; Unknown comes first, so it is the default value 0.
 */
namespace PeldaRia.Analytics.Model
{
    public enum AnalyticAppType
    {
        Unknown,
        Ios,
        Tvos,
        Osx,
        Android,
        Desktop
    }
}
