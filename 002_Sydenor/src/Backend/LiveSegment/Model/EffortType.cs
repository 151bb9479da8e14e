namespace Sydenor.Backend.LiveSegment.Model
{
    /// <summary>
    /// Type of effort, for example KOM or QOM
    /// </summary>
    public enum EffortType
    {
        /// <summary>
        /// King of Mountain. Should be used for Ggravity based climbing checkpoints.
        /// </summary>
        Kom,
        
        /// <summary>
        /// Queen of Mountain. Should be used for Racing events.
        /// </summary>
        Qom,
        
        /// <summary>
        /// Personal Record tracks progress and improvements in rider’s performance.
        /// </summary>
        Pr,
        
        /// <summary>
        /// Used for efforts that are not KOM, QOM or PR.
        /// </summary>
        Unknown
    }
}
