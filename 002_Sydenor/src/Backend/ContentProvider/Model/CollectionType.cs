/*
 * Three content kinds with implicit values: Workout 0, Route 1, Collection 2.
 */
namespace Sydenor.Backend.ContentProvider.Model
{
    public enum CollectionType
    {
        Workout,
        Route,
        Collection
    }
}
