namespace Sydenor.Backend.ContentProvider
{
    /// <summary>
    /// Tabs in <see cref="Scene.Dashboard"/>.
    /// </summary>
    public enum DashboardScreenTab
    {
        /// <summary>
        /// Member order fixes the underlying enum values.
        /// </summary>
        HomeTab,
        RouteTab,
        WorkoutTab,
        EventTab,
        SearchTab,
        ChallengesTab,
        NewContentTab
    }
}
