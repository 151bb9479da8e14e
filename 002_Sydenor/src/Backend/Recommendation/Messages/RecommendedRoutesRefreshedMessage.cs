/*
 * Immutable message that carries a refreshed set of recommended routes together with the scenario
 * they belong to. Both values are set once in the constructor, with no null checks.
 */
using System.Collections.Generic;
using Sydenor.Backend.Route.Model;

namespace Sydenor.Backend.Recommendation.Messages
{
	public class RecommendedRoutesRefreshedMessage
	{
		/// <summary>
		/// Holds the list reference that was passed in; the constructor does not copy it.
		/// </summary>
		public IReadOnlyList<RouteOverview> Routes { get; }
		public string Scenario { get; }

		public RecommendedRoutesRefreshedMessage(IReadOnlyList<RouteOverview> routes, string scenario)
		{
			Routes = routes;
			Scenario = scenario;
		}
	}
}
