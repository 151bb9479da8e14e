/*
 * One training zone with display data and two kinds of bounds, percentage and absolute, each given
 * as a min and a max double.
 */
namespace Sydenor.Backend.User.Model
{
    public interface IUserZoneItem
    {
        string      Name { get; }
        string      Description { get; }
        string      Color { get; }
        double      PercentMin { get; }
        double      PercentMax { get; }
        double      AbsMin { get; }
        double      AbsMax { get; }
    }
}
