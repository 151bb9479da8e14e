/*
 * Turns an angle in degrees and a distance into x and y offsets, with 0 degrees along +y and 90
 * along +x; for example, angle 90 and distance 2 give (2, about 0).
 */
using UnityEngine;

namespace Sydenor.Utils
{
    public static class VectorUtils
    {
        public static (float x, float y) GetVectorFromAngle(float angle, float distance)
        {
            float rad = Mathf.PI * angle / 180f;
            var x = distance * Mathf.Sin(rad);
            var y = distance * Mathf.Cos(rad);
            return (x, y);
        }

    }
}
