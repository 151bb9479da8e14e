/*
 * Builds a fixed default route detail from hard-coded contract data, and turns a single-lap
 * RouteDetail into a multi-lap one. ToMultiLapRouteDetail first computes repeated geometry and one
 * lap-finish split per lap, then hands both to the detail's own overload, which changes that same
 * object. GetCurrentLap and GetLapDistance map a total ridden distance to a zero-based lap index
 * and the distance inside that lap.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Translation;
using RouteThumbnails = ArApp.Bff.Model.Response.RouteThumbnails;

namespace Sydenor.Backend.Route
{
	public static class DefaultRoute
	{
		public const int TutorialRouteId = 93394;

		public const int TutorialRideNextRoute = 80467;

		public const int DefaultRouteId = 93582;

		public const int WorkoutDefaultRecommendedRouteId = 89270;

		/// <summary>
		/// Each read builds new contract data and a new RouteDetail, so a caller who changes the
		/// result does not affect the next read.
		/// </summary>
		public static RouteDetail WorkoutDefaultRecommendedRoute
		{
			get
			{
				RouteDetailContractData routeData = new RouteDetailContractData();
				routeData.Id = WorkoutDefaultRecommendedRouteId;
				routeData.Name = "Bonnievale Valley | South Africa";
				routeData.DistanceMeters = 34500.0;
				routeData.AscendedMeters = 375.0;
				routeData.CountryCodeIso = "ZA";
				routeData.IsOfficialContent = true;
				routeData.CreatedAt = DateTime.Parse("2022-02-22T12:37:01Z", CultureInfo.InvariantCulture);
				routeData.CreatedBy = new CreatedByContractData
				{
					UserName = "OFFICIAL",
					FirebaseUid = "SAMPLE_USER_UID",
					ProfileImageUrl = "https://cdn.example/users-profile-photos/SAMPLE_USER_UID/00000000-0000-0000-0000-000000000000/resized_125x125"
				};
				routeData.Thumbnails = new RouteThumbnails
				{
					Small = "https://static.example/routes/89270/video/thumbnail_313x147.png",
					Medium = "https://static.example/routes/89270/video/thumbnail_645x300.png",
					Large = "https://static.example/routes/89270/video/thumbnail_1080x720.png"
				};
				routeData.Flags = new List<string> { "hd", "2k", "ar", "stravaSegments" };
				routeData.VideoSet = new List<RouteVideoSetContractData>
				{
					new RouteVideoSetContractData
					{
						Url = "https://media.example/routes/89270/video/89270_1440.mp4",
						Quality = 1440,
						SizeBytes = 5262409431L,
						IsOpticalFlow = false
					},
					new RouteVideoSetContractData
					{
						Url = "https://media.example/routes/89270/video/89270_1440_ar.mp4",
						Quality = 1440,
						SizeBytes = 5262490257L,
						IsOpticalFlow = true
					},
					new RouteVideoSetContractData
					{
						Url = "https://media.example/routes/89270/video/89270_1080.mp4",
						Quality = 1080,
						SizeBytes = 3157620452L,
						IsOpticalFlow = false
					},
					new RouteVideoSetContractData
					{
						Url = "https://media.example/routes/89270/video/89270_1080_ar.mp4",
						Quality = 1080,
						SizeBytes = 3157743378L,
						IsOpticalFlow = true
					},
					new RouteVideoSetContractData
					{
						Url = "https://media.example/routes/89270/video/89270_720.mp4",
						Quality = 720,
						SizeBytes = 1053149919L,
						IsOpticalFlow = false
					},
					new RouteVideoSetContractData
					{
						Url = "https://media.example/routes/89270/video/89270_720_ar.mp4",
						Quality = 720,
						SizeBytes = 1053228747L,
						IsOpticalFlow = true
					},
					new RouteVideoSetContractData
					{
						Url = "https://media.example/routes/89270/video/89270_540.mp4",
						Quality = 540,
						SizeBytes = 527014951L,
						IsOpticalFlow = false
					},
					new RouteVideoSetContractData
					{
						Url = "https://media.example/routes/89270/video/89270_540_ar.mp4",
						Quality = 540,
						SizeBytes = 527052811L,
						IsOpticalFlow = true
					}
				};
				routeData.ArProperties = new RouteArPropertiesContractData
				{
					ArFileUrl = "https://static.example/routes/89270/ar/89270",
					ArVersion = 1
				};
				routeData.StartLocation = new RouteLocationContractData
				{
					Latitude = -34.08339698799,
					Longitude = 20.09640402161
				};
				routeData.SupportedOptions = new RouteSupportedOptionsContractData
				{
					MultiLap = false,
					Panorama = false
				};
				routeData.Slope = new RouteSlopeContractData
				{
					AvgPercent = 0.06,
					MaxPercent = 8.72
				};
				// Splits is set to an empty list rather than left unset.
				routeData.Splits = new List<RouteSplitContractData>();
				routeData.IsVideoRoute = true;
				return new RouteDetail(routeData, new RouteGeometryVideoPointsData());
			}
		}
	}
	public static class MultiLapRouteUtils
	{
		/// <summary>
		/// Geometry needs at least two points or CreateMultiLapRouteGeometry throws. The splits
		/// take their lap length from RouteOverview.DistanceMeters, while the geometry takes it
		/// from the last point's Distance, so the two values should agree.
		/// </summary>
		public static RouteDetail ToMultiLapRouteDetail(this RouteDetail detail, int lapCount)
		{
			IReadOnlyList<RouteGeometryPointData> geometry = CreateMultiLapRouteGeometry(detail.Geometry, lapCount);
			IReadOnlyList<RouteSplitData> splits = CreateMultiLapRouteSplits(lapCount, detail.RouteOverview.DistanceMeters);
			// The detail is passed both as the receiver and as an argument, and the method returns
			// that same instance rather than a copy.
			detail.ToMultiLapRouteDetail(detail, lapCount, geometry, splits);
			return detail;
		}

		/// <summary>
		/// A distance that lands exactly on a lap boundary counts toward the lap it ends. With
		/// lapLength 1000: distance 1000 gives ceil(1)-1 = 0, distance 1000.5 gives 1, and distance
		/// 0 gives -1, which is clamped to 0.
		/// </summary>
		public static int GetCurrentLap(double distance, double lapLength)
		{
			int lap = (int)Math.Ceiling(distance / lapLength) - 1;
			if (lap >= 0)
			{
				return lap;
			}
			return 0;
		}

		/// <summary>
		/// With lapLength 1000, distance 2500 gives lap 2 and returns 500. Distance 2000 gives lap
		/// 1 and returns 1000, so a boundary yields a full lap length, not zero.
		/// </summary>
		public static double GetLapDistance(double distance, double lapLength)
		{
			int currentLap = GetCurrentLap(distance, lapLength);
			return distance - currentLap * lapLength;
		}

		private static IReadOnlyList<RouteGeometryPointData> CreateMultiLapRouteGeometry(IReadOnlyList<RouteGeometryPointData> geometry, int lapCount)
		{
			if (geometry == null)
			{
				throw new ArgumentNullException("geometry");
			}
			if (geometry.Count < 2)
			{
				throw new ArgumentException("Route must contains at least two geometry points.", "geometry");
			}
			// The last point's cumulative Distance is the lap length, and it is added once per
			// completed lap to shift each copy forward.
			double distance = geometry.Last().Distance;
			List<RouteGeometryPointData> list = new List<RouteGeometryPointData>();
			for (int i = 0; i < lapCount; i++)
			{
				for (int j = 0; j < geometry.Count; j++)
				{
					// The last point of every lap except the final one is skipped, because it
					// would fall where the next lap's first point lands. Example: points at 0, 50
					// and 100 with 2 laps give 0, 50, 100, 150 and 200. A lapCount of zero or less
					// returns an empty list.
					if (j != geometry.Count - 1 || i >= lapCount - 1)
					{
						RouteGeometryPointData routeGeometryPointData = geometry[j];
						RouteGeometryPointData item = new RouteGeometryPointData
						{
							Latitude = routeGeometryPointData.Latitude,
							Longitude = routeGeometryPointData.Longitude,
							Altitude = routeGeometryPointData.Altitude,
							Distance = routeGeometryPointData.Distance + i * distance
						};
						list.Add(item);
					}
				}
			}
			return list;
		}

		private static IReadOnlyList<RouteSplitData> CreateMultiLapRouteSplits(int lapCount, double lapLength)
		{
			List<RouteSplitData> list = new List<RouteSplitData>();
			for (int i = 0; i < lapCount; i++)
			{
				RouteSplitData routeSplitData = list.LastOrDefault();
				// With a nonzero lapLength, each lap gets a new split at (i + 1) * lapLength. If
				// lapLength is within 0.0001 of zero, the first split is reused and its lap data
				// is overwritten on every pass.
				if (routeSplitData == null || Math.Abs(routeSplitData.DistanceMeters - (i + 1) * lapLength) > 0.0001)
				{
					routeSplitData = new RouteSplitData
					{
						Name = I18n.Route.Get("LapFinish", true) + string.Format(" {0}", i + 1),
						DistanceMeters = (i + 1) * lapLength
					};
					list.Add(routeSplitData);
				}
				// The zero-based lap index is stored. IsFinish is true only on the final lap: with
				// 3 laps, splits sit at L, 2L and 3L, and only the third is flagged.
				routeSplitData.SetLapFinish(true, i);
				routeSplitData.IsFinish = i == lapCount - 1;
			}
			return list;
		}
	}
}
