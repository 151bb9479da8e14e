/*
 * Training view modes; None is the default value 0.
 */
namespace Sydenor.UI.Training
{
    public enum TrainingViewMode
    {
        None,
        Map,
        Video
    }
}
