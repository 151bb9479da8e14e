using System;

namespace PeldaRia.Utils
{
    /// <summary>
    /// Compares dotted version strings part by part as numbers ("3.10" is newer than "3.9");
    /// missing parts count as 0, a part that is not a number compares as text, null is oldest.
    /// </summary>
    public static class VersionComparer
    {
        public static int Compare(string first, string second)
        {
            if (first == null || second == null)
            {
                return first == second ? 0 : first == null ? -1 : 1;
            }

            var a = first.Trim().Split('.');
            var b = second.Trim().Split('.');
            for (var i = 0; i < Math.Max(a.Length, b.Length); i++)
            {
                var x = i < a.Length ? a[i] : "0";
                var y = i < b.Length ? b[i] : "0";
                var result = long.TryParse(x, out var nx) && long.TryParse(y, out var ny)
                    ? nx.CompareTo(ny)
                    : string.CompareOrdinal(x, y);
                if (result != 0)
                {
                    return Math.Sign(result);
                }
            }

            return 0;
        }
    }
}
