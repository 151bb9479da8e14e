using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.UIToolkit.Common.Graph;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements.Tiles.Parts
{
    /// <summary>
    /// A tile's workout profile: the segments drawn by WorkoutGraphPainter, scaled to the highest
    /// segment. Tiles know no rider, so watts are reckoned for a reference FTP and weight.
    /// </summary>
    [UxmlElement]
    public partial class WorkoutProfile : VisualElement
    {
        private const float ReferenceFtp = 200f;
        private const float ReferenceWeight = 75f;

        private IReadOnlyList<WorkoutSegment> segments;
        private float duration;

        public WorkoutProfile()
        {
            generateVisualContent += Draw;
        }

        public void SetData(IReadOnlyList<WorkoutSegment> segments, float duration)
        {
            this.segments = segments;
            this.duration = duration;
            MarkDirtyRepaint();
        }

        private void Draw(MeshGenerationContext mgc)
        {
            if (segments == null || segments.Count == 0 || duration <= 0)
                return;
            var maxPower = segments.Max(s => s.MaxVisualValueInWatts(ReferenceFtp, ReferenceWeight));
            WorkoutGraphPainter.DrawWorkoutProfile(mgc, segments, duration, ReferenceWeight, ReferenceFtp, maxPower);
        }
    }
}
