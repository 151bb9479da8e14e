/*
 * Detail screen data built from a spotlight contract, with value equality. Equals and GetHashCode
 * use only Title, Subtitle and Description. Slug is carried along for building the more-info URL
 * but is not compared, so two instances that differ only in Slug count as equal.
 */
using System;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.ContentProvider.Model;

#nullable enable

namespace Sydenor.Backend.Spotlight.Model
{
    public class SpotlightDetailViewModel : IContentData, IEquatable<SpotlightDetailViewModel>
    {
        public string Title { get; }
        public string Subtitle { get; }
        public string Description { get; }
        public string Slug { get; }

        public SpotlightDetailViewModel(SpotlightContractData data)
        {
            Title = data.Title;
            Subtitle = data.Subtitle;
            Description = data.Description;
            Slug = data.Slug;
        }

        /// <summary>
        /// Strings are compared with ==, which is ordinal and case-sensitive; two null values count
        /// as equal.
        /// </summary>
        public bool Equals(SpotlightDetailViewModel? other)
        {
            if (other == null)
            {
                return false;
            }
            if (Title != other.Title)
            {
                return false;
            }
            if (Subtitle != other.Subtitle)
            {
                return false;
            }
            if (Description != other.Description)
            {
                return false;
            }

            return true;
        }

        public override bool Equals(object? obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // Requires an exact type match, so an instance of a derived type never equals a base
            // instance through this overload.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((SpotlightDetailViewModel)obj);
        }

        public override int GetHashCode()
        {
            // Hashes the same three fields that Equals compares, so equal instances always get
            // equal hash codes.
            return HashCode.Combine(Title, Subtitle, Description);
        }
    }
}
