/*
 * A gender filter; None is zero, so an unset value reads as None.
 */
namespace Sydenor.Backend.User
{
    public enum GenderFilter
    {
        None = 0,
        All,
        Men,
        Women
    }
}
