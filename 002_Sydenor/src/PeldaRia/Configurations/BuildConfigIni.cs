/*
 * Internal string constant Debug, whose value is null.
 */
namespace PeldaRia.Configurations
{
    internal static class BuildConfigIni
    {
        public const string Debug = null;
    }
}
