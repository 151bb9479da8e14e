/*
 * Turns the thumbnail strings of a response into absolute URIs and compares thumbnail sets by
 * those three URIs.
 */
using System;
using System.Collections.Generic;

namespace Sydenor.Backend.Route.Model
{
	public class RouteThumbnails : IEquatable<RouteThumbnails>
	{
		public Uri Small { get; }

		public Uri Medium { get; }

		public Uri Large { get; }

		public RouteThumbnails(ArApp.Bff.Model.Response.RouteThumbnails container)
		{
			// A null container leaves all three URIs null rather than throwing.
			if (container == null)
			{
				return;
			}
			// TryCreate yields null for a null, malformed or relative string, so a bad URL becomes
			// a null property instead of an exception.
			Uri.TryCreate(container.Small, UriKind.Absolute, out var smallUri);
			Small = smallUri;
			Uri.TryCreate(container.Medium, UriKind.Absolute, out var mediumUri);
			Medium = mediumUri;
			Uri.TryCreate(container.Large, UriKind.Absolute, out var largeUri);
			Large = largeUri;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			if (this == obj)
			{
				return true;
			}
			if (obj.GetType() != GetType())
			{
				return false;
			}
			return Equals((RouteThumbnails)obj);
		}

		public bool Equals(RouteThumbnails other)
		{
			if (other == null)
			{
				return false;
			}
			// Null URIs compare equal to each other, so two sets with no thumbnails are equal.
			return EqualityComparer<Uri>.Default.Equals(Small, other.Small) && EqualityComparer<Uri>.Default.Equals(Medium, other.Medium) && EqualityComparer<Uri>.Default.Equals(Large, other.Large);
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(Small, Medium, Large);
		}
	}
}
