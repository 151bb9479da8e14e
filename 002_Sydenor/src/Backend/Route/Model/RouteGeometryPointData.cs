/*
 * Holds one point of a route's geometry, read from and written to JSON under lowercase names.
 * Points compare and hash by the values of all four fields rather than by reference.
 */
using System;
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Route.Model
{
	public class RouteGeometryPointData : IEquatable<RouteGeometryPointData>
	{
		[JsonPropertyName("latitude")]
		public double Latitude { get; set; }

		[JsonPropertyName("longitude")]
		public double Longitude { get; set; }

		[JsonPropertyName("distance")]
		public double Distance { get; set; }

		[JsonPropertyName("altitude")]
		public double Altitude { get; set; }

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
			// Requiring the exact same type keeps a subclass instance from comparing equal to a
			// base instance.
			if (obj.GetType() != GetType())
			{
				return false;
			}
			return Equals((RouteGeometryPointData)obj);
		}

		public bool Equals(RouteGeometryPointData other)
		{
			if (other == null)
			{
				return false;
			}
			if (other != null)
			{
				RouteGeometryPointData routeGeometryPointData = other;
				// Doubles are compared exactly, so values that differ only by rounding are
				// unequal, and a NaN field makes a point unequal to a separate copy of itself.
				return Latitude == routeGeometryPointData.Latitude && Longitude == routeGeometryPointData.Longitude && Distance == routeGeometryPointData.Distance && Altitude == routeGeometryPointData.Altitude;
			}
			return false;
		}

		public override int GetHashCode()
		{
			// Hashes the same four fields that Equals compares, so equal points hash alike.
			return HashCode.Combine(Latitude, Longitude, Distance, Altitude);
		}
	}
}
