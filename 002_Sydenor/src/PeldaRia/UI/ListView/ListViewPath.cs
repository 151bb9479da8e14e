/*
 * Identifies a list position by section and row. It has value equality and orders by section
 * first, then row.
 */
using System;

namespace PeldaRia.UI.ListView
{
    /// <summary>
    /// The place of an item in a list view: its section and its row in the section.
    /// </summary>
    public readonly struct ListViewPath : IEquatable<ListViewPath>, IComparable<ListViewPath>
    {
        /// <summary>
        /// Sorts before every other path.
        /// </summary>
        public static readonly ListViewPath MinValue = new ListViewPath(int.MinValue, int.MinValue);

        public readonly int Section;
        public readonly int Row;

        public ListViewPath(int section, int row)
        {
            Section = section;
            Row = row;
        }

        public bool Equals(ListViewPath other) => Section == other.Section && Row == other.Row;

        public override bool Equals(object obj) => obj is ListViewPath other && Equals(other);

        /// <summary>
        /// The multiplication wraps on overflow in the default unchecked context, so large sections
        /// still hash.
        /// </summary>
        public override int GetHashCode() => (Section * 397) ^ Row;

        /// <summary>
        /// E.g. 1:9 sorts before 2:0, since sections are compared first.
        /// </summary>
        public int CompareTo(ListViewPath other) => Section != other.Section ? Section.CompareTo(other.Section) : Row.CompareTo(other.Row);

        public static bool operator ==(ListViewPath a, ListViewPath b) => a.Equals(b);

        public static bool operator !=(ListViewPath a, ListViewPath b) => !a.Equals(b);

        public override string ToString() => $"{Section}:{Row}";
    }
}
