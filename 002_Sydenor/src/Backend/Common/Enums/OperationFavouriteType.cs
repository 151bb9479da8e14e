/*
 * Says whether a favourite operation adds or removes an item.
 */
namespace Sydenor.Backend.Common.Enums
{
    public enum OperationFavouriteType
    {
        Add,
        Remove,
    }
}
