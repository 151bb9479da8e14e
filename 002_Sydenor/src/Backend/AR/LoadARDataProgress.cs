/*
 * Names the stages of loading AR data: the AR file, the panoramas and the models.
 */
namespace Sydenor.Backend.AR
{
    public enum LoadARDataProgress
    {
        LoadingARFile,
        LoadingPanoramas,
        LoadingModels
    }
}
