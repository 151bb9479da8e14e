/*
 * Immutable workout collection model, copied field by field from a backend contract object. The
 * constructor rejects a null contract with ArgumentNullException. Otherwise it copies the name,
 * slug, type, editable and external flags, image, icon and link URLs, item count and description
 * unchanged.
 */
using System;
using ArApp.Bff.Model.Response;

namespace Sydenor.Backend.Workout.WorkoutCollection.Model
{
    public class WorkoutCollection
    {
        public string Name { get; }
        public string Slug { get; }
        public string CollectionType { get; }
        public bool IsEditable { get; }
        public bool IsExternal { get; }
        public string? ImageUrl { get; }
        public string? IconUrl { get; }
        public string? LinkUrl { get; }
        public int ItemsCount { get; }
        public string? Description { get; }

        /// <summary>
        /// The parameter is nullable so callers can pass a contract straight through, and null is
        /// caught at runtime here.
        /// </summary>
        public WorkoutCollection(WorkoutCollectionContractData? container)
        {
            if (container is null)
                throw new ArgumentNullException("WorkoutCollection cannot be created because container is null.");

            Name = container.Name;
            Slug = container.Slug;
            CollectionType = container.CollectionType;
            IsEditable = container.IsEditable;
            ImageUrl = container.ImageUrl;
            IconUrl = container.IconUrl;
            LinkUrl = container.LinkUrl;
            ItemsCount = container.ItemsCount;
            Description = container.Description;
            IsExternal = container.IsExternal;
        }
    }
}
