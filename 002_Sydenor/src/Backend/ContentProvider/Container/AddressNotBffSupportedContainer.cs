/*
 * Empty marker type that implements IContentContainerContractData and carries no data.
 */
using ArApp.Bff.Model.Content;

namespace Sydenor.Backend.ContentProvider.Container
{
    public class AddressNotBffSupportedContainer : IContentContainerContractData
    {
    }
}
