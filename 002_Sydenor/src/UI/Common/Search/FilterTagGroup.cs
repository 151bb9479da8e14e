/*
 * Wraps route and workout tag data in types that do not depend on the source. FilterTag copies a
 * tag's name and slug. FilterTagGroup copies a group's name and slug and turns each of its tags
 * into a FilterTag, keeping the source order in the Tags array.
 */
using System.Linq;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Workout.Model;

namespace Sydenor.UI.Common.Search {
    public class FilterTag {
        public string Name { get; }
        public string Slug { get; }


        /// <summary>
        /// Protected so that only derived types, or the two public converting constructors, can
        /// build a tag from raw strings.
        /// </summary>
        protected FilterTag(string name, string slug) {
            Name = name;
            Slug = slug;
        }

        public FilterTag(WorkoutTag tag) : this(tag.Name, tag.Slug) {
        }

        public FilterTag(RouteTagData container) : this(container.Name, container.Slug) {
        }
    }

    public class FilterTagGroup {
        public string Name { get; }
        public string Slug { get; }
        public FilterTag[] Tags { get; }

        /// <summary>
        /// Only the public constructors call this, and each of them then fills Tags.
        /// </summary>
        private FilterTagGroup(string name, string slug) {
            this.Name = name;
            this.Slug = slug;
        }

        public FilterTagGroup(RouteTagGroupData data) : this(data.Name, data.Slug) {
            Tags = data.Tags.Select(tag => new FilterTag(tag)).ToArray();
        }

        public FilterTagGroup(WorkoutTagGroup data) : this(data.Name, data.Slug) {
            Tags = data.Tags.Select(tag => new FilterTag(tag)).ToArray();
        }
    }
}
