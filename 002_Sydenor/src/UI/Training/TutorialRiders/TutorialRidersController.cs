/*
 * Adds the riders built by TutorialRidersFactory next to the main rider and, on each Update,
 * adjusts their power, speed or position relative to the main rider. A tutorial rider more than 10
 * distance units ahead of the main rider gets 80–90% of its power, and one more than 10 units
 * behind gets 110–135%. A rider within that band only receives power when it has none. One rider
 * can be switched to drafting mode, in which it is pulled toward a point 3 units ahead of the main
 * rider. Update does nothing until AddTutorialRiders has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using PeldaRia.Maths;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Sydenor.UI.Training.TutorialRiders
{
	public class TutorialRidersController
	{
		private BaseRouteTraining<RouteRider> Training { get; }
		private RouteRider MainRider => this.Training.MainRider;

		private readonly List<TutorialRider> tutorialRiders = new();
		
		private readonly IAssetInstanceManager assetInstanceManager;

		public TutorialRidersController(BaseRouteTraining<RouteRider> training)
		{
			this.Training = training;
			
			this.assetInstanceManager = IoC.Get<IAssetInstanceManager>();
		}
		
		public void Update()
		{
			this.UpdateTutorialRiders(this.tutorialRiders);
		}

		private void UpdateTutorialRiders(List<TutorialRider> ridersToUpdate)
		{
			if (ridersToUpdate == null || ridersToUpdate.Count == 0)
			{
				return;
			}

			var mainRiderPower = this.MainRider.GetCurrentValue(SydenorAttribute.Power);
			
			// A NaN power reading is treated as zero, so it cannot spread into the tutorial
			// riders' power values.
			if(double.IsNaN(mainRiderPower)) 
				mainRiderPower = 0;

			foreach (var tutorialRider in ridersToUpdate)
			{
				tutorialRider.CopyMainRiderValues(this.MainRider);
				
				// Positive when the main rider is ahead of this tutorial rider.
				var distanceDelta = this.MainRider.RouteDistance - tutorialRider.RouteDistance;

				if (tutorialRider.IsTutorialDraftingRider)
				{
					this.UpdateDraftingRider(tutorialRider, mainRiderPower);
					continue;
				}

				// This branch is taken when the tutorial rider is more than 10 units ahead of the
				// main rider, and it gives that rider reduced power.
				if (distanceDelta < -10)
				{
					this.UpdateRiderBehind(tutorialRider, mainRiderPower, distanceDelta);
				}
				else if (distanceDelta > 10)
				{
					this.UpdateRiderAhead(tutorialRider, mainRiderPower, distanceDelta);
				}
				else
				{
					UpdateRiderNear(tutorialRider, mainRiderPower);
				}
			}
		}
		
		public void ToggleTutorialDraftingRider()
		{
			// If any rider is drafting, drafting is switched off for all of them. Otherwise the
			// first rider in the list becomes the drafting rider.
			if (this.tutorialRiders?.Exists(r => r.IsTutorialDraftingRider) ?? false)
			{
				this.tutorialRiders?.ForEach(r => r.IsTutorialDraftingRider = false);
			}
			else
			{
				var rider = this.tutorialRiders?.FirstOrDefault();

				if (rider != null)
				{
					rider.IsTutorialDraftingRider = true;
				}
			}
		}
		
		public void AddTutorialRiders()
		{
			// This guard prevents repeated calls from adding a second set of riders.
			if (this.tutorialRiders.Count > 0)
			{
				return;
			}
			
			var ridersFromSettings = TutorialRidersFactory.CreateTutorialRiders(
				this.MainRider.Ftp,
				this.MainRider.Weight,
				this.MainRider.Route,
				this.MainRider.RouteMaxSpeed,
				this.assetInstanceManager,
				this.MainRider);

			var speed = this.MainRider.Speed;
			
			for (int i = 0; i < ridersFromSettings.Count; i++)
			{
				var rider = ridersFromSettings[i];
				this.Training.AddTutorialRider(rider);
				this.tutorialRiders.Add(rider);
				
				// Riders start 15 units behind the main rider, or at 0 near the route start.
				// Speeds are staggered: with a main speed of 8, the three riders get 9, 10 and 11.
				// A main speed of zero or less gives them 0.
				rider.RouteDistance = Math.Max(this.MainRider.RouteDistance - 15, 0);
				rider.Speed = speed > 0 ? speed + (i + 1) : 0;
			}
		}
		
		private void UpdateRiderBehind(TutorialRider rider, double power, double deltaDistance)
		{
			// Example: a deltaDistance of -30 gives a ratio of 0.85, so a power of 200 becomes
			// 170. The clamp keeps the ratio between 0.8 and 0.9 beyond either end of the -50 to
			// -10 range.
			var ratio = VTMath.Lerp(-50, 0.8, -10, 0.9, deltaDistance);
			ratio = VTMath.Clamp(ratio, 0.8, 0.9);
			rider.Power = power * ratio;

			// When the main rider's power is zero, the scaled power is zero too. In that case this
			// rider's speed is cut directly to 85–95% of the main rider's, but only if this rider
			// is the faster of the two.
			if (rider.Power == 0 && rider.Speed > this.MainRider.Speed)
			{
				ratio = VTMath.Lerp(-50, 0.85, -10, 0.95, deltaDistance);
				ratio = VTMath.Clamp(ratio, 0.85, 0.95);
				rider.Speed = this.MainRider.Speed * ratio;
			}
		}

		private void UpdateRiderAhead(TutorialRider rider, double power, double deltaDistance)
		{
			// Example: a deltaDistance of 30 gives a ratio of 1.225, so a power of 200 becomes
			// 245.
			var ratio = VTMath.Lerp(10, 1.1, 50, 1.35, deltaDistance);
			ratio = VTMath.Clamp(ratio, 1.1, 1.35);
			rider.Power = power * ratio;

			if (rider.Power == 0 && rider.Speed < this.MainRider.Speed)
			{
				ratio = VTMath.Lerp(10, 1.05, 50, 1.15, deltaDistance);
				ratio = VTMath.Clamp(ratio, 1.05, 1.15);
				rider.Speed = this.MainRider.Speed * ratio;
			}
		}

		private static void UpdateRiderNear(TutorialRider rider, double power)
		{
			// A rider in the near band keeps its current power. It is only given power when it has
			// none and the main rider is pedalling, at 90–110% of at least 100. For example, a
			// main power of 50 gives a value between 90 and 110.
			if (rider.Power == 0 && power > 0)
			{
				var ratio = Random.Range(0.9f, 1.1f);
				rider.Power = ratio * Math.Max(power, 100);
			}
		}

		private void UpdateDraftingRider(TutorialRider rider, double power)
		{
			// Each frame closes deltaTime × 0.5 of the gap to the point 3 units ahead of the main
			// rider. At 60 fps that is under 1% per frame, so the rider eases in over several
			// seconds.
			rider.RouteDistance = Mathf.Lerp((float)rider.RouteDistance, (float)this.MainRider.RouteDistance + 3, Time.deltaTime * 0.5f);
			rider.Speed = this.MainRider.Speed;
			rider.Power = power;
		}
	}
}
