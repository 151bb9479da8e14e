namespace PeldaRia.Map
{
    /// <summary>Which map tiles a route needs: only those along its line, or its whole bounding box.</summary>
    public enum MapMode
    {
        Line,
        BoundingBox
    }
}
