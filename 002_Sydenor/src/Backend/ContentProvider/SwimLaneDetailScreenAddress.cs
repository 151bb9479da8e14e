/*
 * Builds the swim lane detail screen address with the lane id as a parameter; the private
 * constructor serves only Any, which has no parameters and matches by path.
 */
using ArApp.Bff.Model.Content;
using ArApp.Bff.Model.Containers;

namespace Sydenor.Backend.ContentProvider
{
    public class SwimLaneDetailScreenAddress : BaseScreenAddress
    {
        public const string SwimLaneIdParamName = "swimlane-id";
        
        public string SwimLaneId { get; }

        private SwimLaneDetailScreenAddress()
            : base(ScreenType.SwimLaneDetailScreen, AddressParameters.Empty)
        {
        }

        public SwimLaneDetailScreenAddress(string swimLaneId)
            : this(swimLaneId, AddressParameters.Builder())
        {
        }

        /// <summary>
        /// Adds the id to the caller's own builder, which changes it; a null id, or a builder that
        /// already holds swimlane-id, throws.
        /// </summary>
        public SwimLaneDetailScreenAddress(string swimLaneId, AddressParameters.AddressParametersBuilder parametersBuilder)
            : base(ScreenType.SwimLaneDetailScreen, parametersBuilder
                .Add(SwimLaneIdParamName, swimLaneId)
                .Build())
        {
            SwimLaneId = swimLaneId;
        }

        public static readonly SwimLaneDetailScreenAddress Any = new SwimLaneDetailScreenAddress();
    }
}
