/*
 * Builds the route header's read-only data from its contract object. Scalar values are copied as
 * they are, while the partner and creator contracts are wrapped in their own view models. The
 * constructor throws on null data instead of building an empty header.
 */
using ArApp.Bff.Model;
using ArApp.Bff.Model.Content.Response.Route;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Content.Model;
using System;
using Sydenor.Backend.ContentProvider.Model;

namespace Sydenor.Backend.Route.Model
{
	public class RouteHeaderViewModel : IContentData
	{
		public int RouteId { get; }
		public string Name { get; }
		public string Description { get; }
		public string CountryCodeIso { get; }
		public double Rating { get; }
		public int RatingsCount { get; }
		public double DistanceMeters { get; }
		public double AscendedMeters { get; }
		public int CoinsForCompletion { get; }
		public PartnerViewModel Partner { get; }
		public CreatedByViewModel CreatedBy { get; }
		public bool IsOfficialContent { get; }
		public RouteAccessibility Accessibility { get; }
		public int PersonalRecordSeconds { get; }
		public int EstimatedTimeSeconds { get; }

		public RouteHeaderViewModel(RouteHeaderViewModelContractData data)
		{
			if (data == null)
			{
				throw new ArgumentNullException(nameof(data), "Contract data cannot be null.");
			}
			RouteId = data.RouteId;
			Name = data.Name;
			Description = data.Description;
			CountryCodeIso = data.CountryCodeIso;
			Rating = data.Rating;
			RatingsCount = data.RatingsCount;
			DistanceMeters = data.DistanceMeters;
			AscendedMeters = data.AscendedMeters;
			CoinsForCompletion = data.CoinsForCompletion;
			// Wrapped only when present: a missing partner stays null rather than becoming an
			// empty view model, so readers must null-check Partner.
			Partner = data.Partner != null ? new PartnerViewModel(data.Partner) : null;
			// Same rule as Partner: CreatedBy is null whenever the contract has no creator.
			CreatedBy = data.CreatedBy != null ? new CreatedByViewModel(data.CreatedBy) : null;
			IsOfficialContent = data.IsOfficialContent;
			Accessibility = data.Accessibility;
			PersonalRecordSeconds = data.PersonalRecordSeconds;
			EstimatedTimeSeconds = data.EstimatedTimeSeconds;
		}
	}
}
