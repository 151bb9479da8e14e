
/*
 * Builders report which content entity types they support and build a container from contract
 * data.
 */
namespace Sydenor.Backend.ContentProvider.Container.Builder
{
    public interface IContainerBuilder
    {
        bool CanBuild(ArApp.Bff.Model.Content.ContentEntityType entityType);
        IContentContainer Build(ArApp.Bff.Model.Content.ContentDataContainerContractData dataContainer);
    }
}
