using System.Collections.Generic;

namespace Sydenor.Backend.NewContent.Model
{
    /// <summary>
    /// A page of new content: the items returned and how many there are in all.
    /// </summary>
    public class NewContentItems<T>
    {
        public List<T> Items { get; }
        public int TotalCount { get; }

        public NewContentItems(List<T> items, int totalCount)
        {
            Items = items ?? new List<T>();
            TotalCount = totalCount;
        }
    }
}
