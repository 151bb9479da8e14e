/*
 * Rewrites a jagged array of color columns into one flat array, row by row. Entry x * width + y
 * takes row x of column y, and the size comes from the first column, which must exist.
 */
using Sydenor.Backend.Route.Model;
using UnityEngine;

namespace Sydenor.UI.Route.Tiles.Utils
{
    public static class GeneratorUtils
    {
        public static Color[] FlattenColumnMajor(Color[][] columns)
        {
            int height = columns[0].Length;
            int width = columns.Length;

            Color[] flat = new Color[height * width];

            for (int x = 0; x < height; x++)
                for (int y = 0; y < width; y++)
                    flat[x * width + y] = columns[y][x];

            return flat;
        }
    }
}
