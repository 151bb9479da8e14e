/*
 * Loading and showing states, first for categories and then for parts.
 */
namespace Sydenor.UI.UIToolkit.Garage
{
    public enum ContentViewState
    {
        LoadingCategories,
        ShowingCategories,
        LoadingParts,
        ShowingParts
    }
}
