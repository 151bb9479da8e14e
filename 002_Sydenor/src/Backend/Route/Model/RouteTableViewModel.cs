/*
 * Builds the route detail table's values from its contract, copying scalars as they are and
 * converting the video set through RouteConvertor. The constructor throws on null data.
 */
using ArApp.Bff.Model.Content.Response.Route;
using ArApp.Bff.Model.Response;
using System;
using System.Collections.Generic;
using Sydenor.Backend.Route.Api;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.ContentProvider.Model;

namespace Sydenor.Backend.Route.Model
{
	public class RouteTableViewModel : IContentData
	{
		public double AscendedMeters { get; }
		public double AvgPercent { get; }
		public double MaxPercent { get; }
		public int OnlineRidersCount { get; }
		public IReadOnlyList<RouteVideoSetData> VideoSet { get; }
		public bool IsAr { get; }
		public string CountryCodeIso { get; }
		public int RatingsCount { get; }
		public double Rating { get; }
		public bool IsVideoRoute { get; }

		public RouteTableViewModel(RouteTableViewModelContractData data)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data", "Contract data cannot be null.");
			}
			AscendedMeters = data.AscendedMeters;
			AvgPercent = data.AvgPercent;
			MaxPercent = data.MaxPercent;
			OnlineRidersCount = data.OnlineRidersCount;
			IReadOnlyList<RouteVideoSetContractData> videoSet = data.VideoSet;
			// Unlike the profile view model's lists, a missing video set stays null here instead
			// of becoming empty, so readers must check for null.
			VideoSet = ((videoSet != null) ? RouteConvertor.ToVideoSet(videoSet) : null);
			IsAr = data.IsAr;
			CountryCodeIso = data.CountryCodeIso;
			RatingsCount = data.RatingsCount;
			Rating = data.Rating;
			IsVideoRoute = data.IsVideoRoute;
		}
	}
}
