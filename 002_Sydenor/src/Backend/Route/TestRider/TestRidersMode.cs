/*
 * Explicit values zero to seven; OnTheStart is the zero default, and the split and merge modes
 * come in numbered pairs.
 */
namespace Sydenor.Backend.Route.TestRider
{
    public enum TestRidersMode
    {
        OnTheStart          = 0,
        UniformDistribution = 1,
        RandomDistribution  = 2,
        StartSort           = 3,
        GroupSplit1         = 4,
        GroupSplit2         = 5,
        GroupMerge1         = 6,
        GroupMerge2         = 7,
    }
}
