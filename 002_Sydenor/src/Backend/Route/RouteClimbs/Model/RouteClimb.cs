/*
 * Copies a route climb contract into an immutable model, converting the textual category into the
 * ClimbType enum.
 */
using ArApp.Bff.Model.Response;

namespace Sydenor.Backend.Route.RouteClimbs.Model
{
    /// <summary>
    /// Route climb object.
    /// </summary>
    public class RouteClimb
    {
        /// <summary>
        /// Climb types.
        /// </summary>
        public enum ClimbType
        {
            /// <summary>
            /// The enum values are offset by one from the category numbers: Cat1 is 0, Cat5 is 4,
            /// and Hc follows at 5.
            /// </summary>
            Cat1 = 0,
            Cat2 = 1,
            Cat3 = 2,
            Cat4 = 3,
            Cat5 = 4,
            Hc = 5
        }

        public string Id { get; }
        public string Name { get; }
        public double StartPointDistanceMeters { get; }
        public double EndPointDistanceMeters { get; }
        public double DistanceMeters { get; }
        public double ElevationMeters { get; }
        public double AverageGrade { get; }
        public ClimbType ClimbCategory { get; }

        public RouteClimb(RouteClimbContractData data)
        {
            Id = data.Id;
            Name = data.Name;
            StartPointDistanceMeters = data.StartPointDistanceMeters;
            EndPointDistanceMeters = data.EndPointDistanceMeters;
            DistanceMeters = data.DistanceMeters;
            ElevationMeters = data.ElevationMeters;
            AverageGrade = data.AverageGrade;
            ClimbCategory = ParseClimbCategory(data.ClimbCategory);
        }

        /// <summary>
        /// Parse climb category.
        /// </summary>
        public static ClimbType ParseClimbCategory(string category)
        {
            // Matching is case-insensitive, so "HC" and "hc" both give Hc; null, empty or any
            // other text, e.g. "0" or "6", falls back to Cat1, so an unknown category cannot be
            // told apart from a real category 1.
            return category?.ToLower() switch
            {
                "1"  => ClimbType.Cat1,
                "2"  => ClimbType.Cat2,
                "3"  => ClimbType.Cat3,
                "4"  => ClimbType.Cat4,
                "5"  => ClimbType.Cat5,
                "hc" => ClimbType.Hc,
                _    => ClimbType.Cat1
            };
        }
    }
}
