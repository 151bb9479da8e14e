/*
 * Constant is zero, the default mode.
 */
namespace Sydenor.Backend.Route.TestRider
{
    public enum TestRiderMode
    {
        Constant = 0,
        ConstantRandom = 1,
        Natural = 2,
    }
}
