/*
 * Desktop metrics: 62-by-52 buttons, 10-unit spacing, and a column centred with no offset.
 */
#nullable enable
using UnityEngine;

namespace Sydenor.UI.Training.Kudos
{
    public class KudosViewDesktop : KudosViewBase
    {
        protected override Vector2 ButtonSize => new(62.0f, 52.0f);
        protected override float LabelSpacing => 10.0f;
        protected override float TopOffset => 0.0f;
    }
}
