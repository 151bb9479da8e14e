/*
 * Mobile metrics: smaller 42-by-35 buttons, 7-unit spacing, and the column shifted by 40 units.
 */
#nullable enable
using UnityEngine;

namespace Sydenor.UI.Training.Kudos
{
    public class KudosViewMobile : KudosViewBase
    {
        protected override Vector2 ButtonSize => new(42.0f, 35.0f);
        protected override float LabelSpacing => 7.0f;
        protected override float TopOffset => 40.0f;
    }
}
