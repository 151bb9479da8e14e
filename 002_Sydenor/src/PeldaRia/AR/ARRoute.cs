/*
 * Turns a route's raw camera path and per-frame arrays into lookups by frame. The constructor
 * converts float triples to vectors and precomputes the cumulative distance at each camera
 * position. GetDistanceForFrame and GetFrameAtDistance map between frame and distance over that
 * table, and the other getters interpolate their array linearly between the two entries around a
 * fractional frame. Every lookup clamps to the array ends, and an empty or missing array gives
 * zero or identity instead of throwing.
 */
using System;
using UnityEngine;

namespace PeldaRia.AR
{
    /// <summary>
    /// The camera path of a route video, ready for lookups by frame: the distance along the path is
    /// the sum of the steps between camera positions, and fractional frames are interpolated.
    /// </summary>
    public class ARRoute
    {
        private readonly ARRouteData data;
        private readonly double[] distances;
        private readonly Vector3[] lightDirections;
        private readonly Vector3[] mainRiderPositions;

        public int Version { get; }
        public Vector3[] CameraPositions { get; }
        public float[] TrajectoryCurvatures { get; }
        public int VideoFrameOffset { get; set; }
        public float CameraHeight => data.CameraHeight;
        public float RiderScale => data.RiderScale;
        public bool HasMainRiderTrajectory => mainRiderPositions.Length > 0;
        public bool HasLightings => data.Lightings != null && data.Lightings.Length > 0;

        public ARRoute(ARRouteData route, int version)
        {
            data = route ?? throw new ArgumentNullException(nameof(route));
            Version = version;
            VideoFrameOffset = route.VideoFrameOffset;
            CameraPositions = ToVectors(route.CameraPositions);
            lightDirections = ToVectors(route.LightDirections);
            mainRiderPositions = ToVectors(route.MainRiderPositions);
            // Missing curvatures become an all-zero array as long as the path, so there is still
            // one value per frame.
            TrajectoryCurvatures = route.TrajectoryCurvatures ?? new float[CameraPositions.Length];
            // distances[0] stays 0 and each later entry adds one step length. For positions
            // (0,0,0), (3,4,0), (3,4,0) the table is 0, 5, 5: it never decreases and stays flat
            // where the camera stands still.
            distances = new double[CameraPositions.Length];
            for (int i = 1; i < CameraPositions.Length; i++)
                distances[i] = distances[i - 1] + Vector3.Distance(CameraPositions[i - 1], CameraPositions[i]);
        }

        public double GetDistanceForFrame(float frame)
        {
            if (distances.Length == 0) return 0;
            if (frame <= 0) return distances[0];
            int i = (int)frame;
            // Frames at or past the last index clamp to the total length. With the table 0, 5, 10,
            // frame 1.4 gives 5 + 5 × 0.4 = 7.
            if (i >= distances.Length - 1) return distances[distances.Length - 1];
            return distances[i] + (distances[i + 1] - distances[i]) * (frame - i);
        }

        /// <summary>
        /// Inverse of GetDistanceForFrame, clamped to the path; on a standing stretch it gives the
        /// first frame of it.
        /// </summary>
        public double GetFrameAtDistance(double distance)
        {
            if (distances.Length == 0 || distance <= distances[0]) return 0;
            if (distance > distances[distances.Length - 1]) return distances.Length - 1;
            int i = Array.BinarySearch(distances, distance);
            // An exact match can land anywhere inside a run of equal distances, so the loop steps
            // back to the first one. With the table 0, 5, 5, 8, a distance of 5 gives frame 1.
            if (i >= 0)
            {
                while (i > 0 && distances[i - 1] == distance) i--;
                return i;
            }
            // A miss returns the complement of the insertion point, so ~i - 1 is the entry just
            // below. With the table 0, 5, 10 and distance 7, the insertion point is 2, so i = 1
            // and the frame is 1 + 2/5 = 1.4. The range checks above keep i + 1 inside the array
            // and the two bracketing entries different, so the divisor is never zero.
            i = ~i - 1;
            return i + (distance - distances[i]) / (distances[i + 1] - distances[i]);
        }

        public float GetVisibility(float frame) => At(data.Visibilities, frame);
        public float GetTrajectoryCurvature(float frame) => At(TrajectoryCurvatures, frame);
        public float GetLeftSideOffset(float frame) => At(data.LeftSideOffsets, frame);
        public float GetRightSideOffset(float frame) => At(data.RightSideOffsets, frame);
        public float GetShadowIntensity(float frame) => At(data.ShadowIntensities, frame);
        public Vector3 GetCameraPosition(float frame) => At(CameraPositions, frame);
        public Vector3 GetMainRiderPosition(float frame) => At(mainRiderPositions, frame);

        public Quaternion GetLightDirection(float frame)
        {
            Vector3 direction = At(lightDirections, frame);
            // A zero vector, from a missing or malformed entry, has no direction to look along, so
            // identity is returned.
            return direction == Vector3.zero ? Quaternion.identity : Quaternion.LookRotation(direction);
        }

        /// <summary> The light at a frame, interpolated between the two entries around it. </summary>
        public ARLightingData GetLighting(float frame)
        {
            // Callers check HasLightings first, because this method has no empty-array guard like
            // the At helpers.
            var values = data.Lightings;
            int i = Mathf.Clamp((int)frame, 0, values.Length - 1);
            var a = values[i] ?? new ARLightingData();
            // A null entry becomes default lighting, and a null or absent next entry repeats the
            // current one, so the light holds steady at the last frame.
            var b = i + 1 < values.Length ? values[i + 1] ?? a : a;
            float t = Mathf.Clamp01(frame - i);
            return new ARLightingData
            {
                Temperature = Mathf.Lerp(a.Temperature, b.Temperature, t),
                Intensity = Mathf.Lerp(a.Intensity, b.Intensity, t),
                ShadowStrength = Mathf.Lerp(a.ShadowStrength, b.ShadowStrength, t),
                Ambient = Mathf.Lerp(a.Ambient, b.Ambient, t)
            };
        }

        /// <summary>
        /// Entries that are null or hold fewer than three floats become zero vectors, which keeps
        /// indexes aligned with frames; a null array gives an empty result.
        /// </summary>
        private static Vector3[] ToVectors(float[][] values) =>
            Array.ConvertAll(values ?? new float[0][], v => v == null || v.Length < 3 ? Vector3.zero : new Vector3(v[0], v[1], v[2]));

        private static Vector3 At(Vector3[] values, float frame)
        {
            if (values == null || values.Length == 0) return Vector3.zero;
            int i = Mathf.Clamp((int)frame, 0, values.Length - 1);
            // The last index has no successor, so its value is returned as is. Unity's Lerp clamps
            // t, so negative frames give values[0].
            return i + 1 < values.Length ? Vector3.Lerp(values[i], values[i + 1], frame - i) : values[i];
        }

        private static float At(float[] values, float frame)
        {
            if (values == null || values.Length == 0) return 0;
            int i = Mathf.Clamp((int)frame, 0, values.Length - 1);
            return i + 1 < values.Length ? Mathf.Lerp(values[i], values[i + 1], frame - i) : values[i];
        }
    }
}
