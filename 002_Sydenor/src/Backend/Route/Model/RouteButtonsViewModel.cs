/*
 * Copies a route's button state from its contract object into read-only properties. The
 * constructor rejects null data and otherwise takes every value as it is, so an instance never
 * changes after creation.
 */
using ArApp.Bff.Model.Content.Response.Route;
using System;
using Sydenor.Backend.ContentProvider.Model;

namespace Sydenor.Backend.Route.Model
{
	public class RouteButtonsViewModel : IContentData
	{
		public int Id { get; }
		public bool IsFavourite { get; }
		public bool CanWatch { get; }
		public bool IsArRoute { get; }
		public bool IsVideoRoute { get; }
		public TimeSpan PersonalRecord { get; }

		public RouteButtonsViewModel(RouteButtonsViewModelContractData data)
		{
			if (data == null)
			{
				// Failing here means no instance exists with defaulted values.
				throw new ArgumentNullException(nameof(data), "Contract data cannot be null.");
			}
			Id = data.Id;
			IsFavourite = data.IsFavourite;
			CanWatch = data.CanWatch;
			IsArRoute = data.IsArRoute;
			IsVideoRoute = data.IsVideoRoute;
			PersonalRecord = data.PersonalRecord;
		}
	}
}
