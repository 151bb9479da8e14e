/*
 * Holds four edge insets as a mutable value type, with sums across each axis for size arithmetic.
 */
namespace PeldaRia.UI
{
    /// <summary>
    /// Space kept free inside a rect's edges.
    /// </summary>
    public struct Insets
    {
        public static readonly Insets zero = new Insets(0);

        public float left;
        public float top;
        public float right;
        public float bottom;

        public Insets(float all) : this(all, all, all, all)
        {
        }

        public Insets(float left, float top, float right, float bottom)
        {
            this.left = left;
            this.top = top;
            this.right = right;
            this.bottom = bottom;
        }

        /// <summary>
        /// Total horizontal space taken, e.g. Insets(5) gives 10.
        /// </summary>
        public float leftRight => left + right;

        public float topBottom => top + bottom;
    }
}
