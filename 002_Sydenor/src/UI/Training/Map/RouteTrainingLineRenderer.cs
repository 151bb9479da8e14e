using System.Collections.Generic;
using Sydenor.Backend.Route.Model;
using UnityEngine;

namespace Sydenor.UI.Training.Map
{
    /// <summary>
    /// The route line on the map, coloured by slope. The stretch just ahead of the rider (the
    /// proximity line) starts at the first point past the rider; the width follows the camera's
    /// distance. It holds what a line mesh is drawn from; the drawing is the engine's.
    /// </summary>
    public class RouteTrainingLineRenderer : MonoBehaviour
    {
        private const float BaseWidth = 4f;

        private IReadOnlyList<RouteGeometryPointData> geometry;

        public IReadOnlyList<Vector3> Points { get; private set; } = new List<Vector3>();
        public IReadOnlyList<Color> Colors { get; private set; } = new List<Color>();
        public int ProximityStartIndex { get; private set; }
        public float Width { get; private set; } = BaseWidth;

        public void UpdatePoints(IReadOnlyList<RouteGeometryPointData> originalGeometry, List<Vector3> pointsInUnitySpace)
        {
            geometry = originalGeometry;
            Points = pointsInUnitySpace;
            Colors = originalGeometry.GetSlopeSegmentColorsFromRoute();
        }

        public void UpdateProximityLine(double riderDistance)
        {
            if (geometry == null)
            {
                return;
            }
            var index = 0;
            while (index < geometry.Count - 1 && geometry[index].Distance <= riderDistance)
            {
                index++;
            }
            ProximityStartIndex = index;
        }

        public void UpdateLineThickness(float distanceRatioToCamera)
        {
            Width = BaseWidth * Mathf.Max(0.25f, distanceRatioToCamera);
        }
    }
}
