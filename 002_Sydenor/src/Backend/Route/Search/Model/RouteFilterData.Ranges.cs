namespace Sydenor.Backend.Route.Search.Model
{
    public partial class RouteFilterData
    {
        // A range affects the search once either of its bounds is set.
        public bool AffectsDistance => Distance.From.HasValue || Distance.To.HasValue;
        public bool AffectsAscend => Ascended.From.HasValue || Ascended.To.HasValue;
        public bool AffectsSlopeMax => MaxSlope.From.HasValue || MaxSlope.To.HasValue;
        public bool AffectsSlopeAvg => AvgSlope.From.HasValue || AvgSlope.To.HasValue;
    }
}
