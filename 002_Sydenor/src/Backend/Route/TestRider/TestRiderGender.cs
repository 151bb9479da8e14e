/*
 * Random is a third option beside the two fixed genders.
 */
namespace Sydenor.Backend.Route.TestRider
{
    public enum TestRiderGender
    {
        Male = 0,
        Female = 1,
        Random = 2,
    }
}
