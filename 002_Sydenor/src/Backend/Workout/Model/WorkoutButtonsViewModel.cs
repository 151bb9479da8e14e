/*
 * Immutable snapshot, copied from BFF contract data, of a workout's id, favourite flag, route
 * choice, user FTP and which FTP control to offer; it also serves as recommended-content data.
 */
using Sydenor.Backend.ContentProvider.Model;

namespace Sydenor.Backend.Workout.Model
{
    public class WorkoutButtonsViewModel : IRecommendedContentData
    {
        public int Id { get; }
        public WorkoutDetailViewModel.FtpControlType FtpControl { get; }
        public bool IsFavourite { get; }
        public int RouteId { get; }
        public string RouteName { get; }
        public bool RouteCanBeChanged { get; }
        public int UserFtp { get;  }

        /// <summary>
        /// Every value is copied once here, so later changes to the contract data do not show
        /// through; null data throws on the first property read.
        /// </summary>
        public WorkoutButtonsViewModel(ArApp.Bff.Model.Content.Response.Workout.WorkoutButtonsViewModelContractData data)
        {
            Id = data.Id;
            IsFavourite = data.IsFavourite;
            // FTP ramp tests get no FTP control, 20-minute tests use the test target, and every
            // other type uses the user FTP.
            FtpControl = data.WorkoutType switch
            {
                ArApp.Bff.Model.Response.WorkoutType.Ftp => WorkoutDetailViewModel.FtpControlType.None,
                ArApp.Bff.Model.Response.WorkoutType.FtpTest20Minutes => WorkoutDetailViewModel.FtpControlType.TestFtp,
                _ => WorkoutDetailViewModel.FtpControlType.UserFtp
            };
            RouteId = data.RouteId;
            RouteName = data.RouteName;
            RouteCanBeChanged = data.RouteCanBeChanged;
            UserFtp = data.UserFtp;
        }
        
        public string RecommendationId { get; }
    }
}
