using Sydenor.Backend.Career.Levels;

namespace Sydenor.Backend.Career.Model
{
    /// <summary>
    /// A sublevel as the UI shows it: its 0-based flat index, data and the badge border of its main level.
    /// </summary>
    public class CareerLevelViewModel
    {
        public int Level { get; set; }
        public string Title { get; set; }
        public int Experience { get; set; }
        public CareerBadgeData BadgeData { get; set; }
        public CareerMainLevelData MainLevel { get; set; }
        public string TemplateLowResolutionUrl { get; set; }
        public string TemplateHighResolutionUrl { get; set; }
    }
}
