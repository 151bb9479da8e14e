/*
 * Desktop variant of the title bar, adding nothing to TitleViewBase.
 */
namespace Sydenor.UI.Common.Title
{
    public class TitleViewDesktop : TitleViewBase
    {
    }
}
