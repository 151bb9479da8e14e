/*
 * A progress bar segment with a settable value and separate colors for complete and incomplete
 * parts.
 */
using UnityEngine;

namespace Sydenor.UI.Common.Views.ProgressSegmentView
{
    public interface IProgressSegment
    {
        float Value { get; set; }
        Color BarColorComplete { get; set; }
        Color BarColorIncomplete { get; set; }
    }
}
