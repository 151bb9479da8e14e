/*
 * Converts an object into its data form T.
 */
namespace Sydenor.Backend.Storage
{
    public interface IDataSerializable<T>
    {
        T ToData();
    }
}
