/*
 * When the selected rect sits directly inside a RangeSliderInputView, the highlight frames that
 * parent view. Otherwise it targets the selected rect, or null when nothing is selected.
 */
using PeldaRia.UI;
using ViewFilterPanel = Sydenor.UI.Common.Search.FilterPanel;

namespace Sydenor.UI.Common.Navigation
{
    public class UINavigationContainerRangeSliderInputView : UINavigationContainerDefault
    {
        public override UIRect TargetUIItem()
        {
            var targetRect = GetNavigation().Selected?.Rect;

            if (targetRect != null)
                if (targetRect.ParentRect is ViewFilterPanel.RangeSliderInputView)
                    return targetRect.ParentRect;

            return targetRect;
        }
    }
}
