/*
 * Exposes a read-only integer identifier for entities that carry one.
 */
namespace Sydenor.Backend.Common.Interfaces
{
    public interface IWithId
    {
        int Id { get; }
    }
}
