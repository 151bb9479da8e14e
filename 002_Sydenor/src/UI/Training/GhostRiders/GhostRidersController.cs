/*
 * Keeps a route training's ghost riders in step with a requested count and steers each ghost so it
 * rides close to the main rider. Each Update first reconciles the count. New ghosts come from
 * GhostRidersFactory and are registered with the RouteTraining as well as kept in a local list,
 * while removed ghosts leave both. It then adjusts every ghost from the main rider's current
 * power, speed and distance, so the local list and the training's ghost set must always change
 * together.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Settings;
using PeldaRia.Maths;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Sydenor.UI.Training.GhostRiders
{
    public class GhostRidersController: IGhostRidersController
    {
        private readonly IAssetInstanceManager assetInstanceManager;
        private readonly IUserAvatarManager userAvatarManager;

        /// <summary>
        /// Ghosts in creation order. Position N holds the factory's character at index N, because
        /// each batch is created for the range from the old count to the new one, and that is why
        /// removal works from the end.
        /// </summary>
        private readonly List<GhostRider> ghostRiders = new List<GhostRider>();

        public GhostRidersController(RouteTraining training)
        {
            Training = training;
            assetInstanceManager = IoC.Get<IAssetInstanceManager>();
            userAvatarManager = IoC.Get<IUserAvatarManager>();
        }

        private RouteTraining Training { get; }
        private RouteRider MainRider => Training.MainRider;

        /// <summary>
        /// Target number of ghosts, set from outside and applied on the next Update. Above the
        /// factory's eleven characters no further ghosts are created, so the list stays at eleven.
        /// </summary>
        public int GhostRidersCount { get; set; }

        /// <summary>
        /// Count reconciliation runs first so ghosts added this frame already get this frame's
        /// reality, drafting and power settings in the adjustment pass.
        /// </summary>
        public virtual void Update()
        {
            UpdateGhostRidersCount();
            UpdateGhostRiders(ghostRiders);
        }

        private void AddGhostRider(GhostRider rider)
        {
            Training.AddGhostRider(rider);
        }

        private void RemoveGhostRider(int riderId)
        {
            Training.RemoveGhostRider(riderId);
        }
        
        private void UpdateGhostRidersCount()
        {
            var previousGhostRidersCount = ghostRiders.Count;
            var currentGhostRidersCount = GhostRidersCount;
            
            if (currentGhostRidersCount > previousGhostRidersCount)
            {
                // Asks for the characters in the index range from the old count to the new one;
                // going from 2 to 5 yields the characters at positions 2, 3 and 4.
                var newGhostRiders = GhostRidersFactory.CreateRiders
                    (
                        MainRider.Ftp,
                        MainRider.Weight,
                        MainRider.Route,
                        MainRider.RouteMaxSpeed,
                        previousGhostRidersCount, 
                        currentGhostRidersCount, 
                        MainRider.AvatarSetup,
                        assetInstanceManager,
                        userAvatarManager
                    );

                var distance = MainRider.RouteDistance;
                var speed = MainRider.Speed;
                var power = MainRider.GetCurrentValue(SydenorAttribute.Power);
                // A NaN power reading is treated as zero so the ghosts' multiplied power stays a
                // number.
                if (double.IsNaN(power))
                {
                    power = 0;
                }

                foreach (var ghostRider in newGhostRiders)
                {
                    AddGhostRider(ghostRider);
                    ghostRiders.Add(ghostRider);

                    // Once the main rider has covered some distance, each ghost starts 5 to 14
                    // units ahead (the int overload of Random.Range excludes its upper bound),
                    // capped at the route length; otherwise it shares the main rider's distance.
                    if (distance > 0)
                    {
                        ghostRider.RouteDistance = Math.Min(distance + Random.Range(5, 15), ghostRider.Route.Length);
                    }
                    else
                    {
                        ghostRider.RouteDistance = distance; 
                    }
                    
                    // Speed and power are spread within ±10% of the main rider's values, so new
                    // ghosts do not start identical.
                    ghostRider.Speed = Random.Range(0.9f, 1.1f) * speed;
                    ghostRider.Power = Random.Range(0.9f, 1.1f) * power;
                }
            }
            else if(currentGhostRidersCount < previousGhostRidersCount)
            {
               // Counts down from the old count and takes the last entry each time, so going from
               // 5 to 3 removes the ghosts at positions 4 and then 3, locally and in the training.
               for (var index=previousGhostRidersCount; index > currentGhostRidersCount; index--)
               {
                   var ghostRider = ghostRiders[index-1];
                   ghostRiders.Remove(ghostRider);
                   RemoveGhostRider(ghostRider.Id);
               }
            }
        }

        private void UpdateGhostRiders(List<GhostRider> ridersToUpdate)
        {
            if (ridersToUpdate == null || ridersToUpdate.Count == 0)
            {
                return;
            }
            
            // The main rider's power is read once per pass and shared by every ghost, with NaN
            // becoming zero.
            var power = MainRider.GetCurrentValue(SydenorAttribute.Power);
            if (double.IsNaN(power))
            {
                power = 0;
            }

            foreach (var ghostRider in ridersToUpdate)
            { 
                var mainRider = MainRider;
                if (mainRider != null)
                {
                    // Ghosts take the main rider's reality level, drafting factor and force
                    // reduction coefficient, using 1 when there is no RideReality.
                    ghostRider.RealityLevel = mainRider.RealityLevel;
                    ghostRider.DraftingParameter = mainRider.CurrentDraftingFactor;
                    ghostRider.ForceReductionCoefficient = mainRider.RideReality?.ForceReductionCoefficient ?? 1;
                }     

                // Cadence follows the power left from the previous frame or from creation: zero
                // power gives zero cadence, and any other power gives the default cadence.
                if (ghostRider.Power == 0.0)
                {
                    ghostRider.Cadence = 0;
                }
                else
                {
                    ghostRider.Cadence = ghostRider.DefaultCadence;
                }

                // Positive means the ghost is behind the main rider, negative that it is ahead.
                var distanceDiff = MainRider.RouteDistance - ghostRider.RouteDistance;

                // A gap beyond 200 either way is not steered back. The ghost is moved to 15–24
                // behind the main rider (not below 0) at 110–120% of its speed, and the rest of
                // the pass skips it.
                if (Math.Abs(distanceDiff) > 200)
                {
                    ghostRider.RouteDistance = Math.Max(0, MainRider.RouteDistance - Random.Range(15, 25));
                    ghostRider.Speed = Random.Range(1.1f, 1.2f) * MainRider.Speed;
                    continue;
                }

                //ghost rider is ahead of the main rider
                if (distanceDiff < -10)
                {
                    // The further ahead, the less power. The factor runs from 0.9 at 10 ahead to
                    // 0.8 at 50 ahead and is clamped to that range, so at 30 ahead the ghost gets
                    // 0.85 of the main rider's power.
                    var newPowerFactor = VTMath.Lerp(-50, 0.8, -10, 0.9, distanceDiff);
                    newPowerFactor = VTMath.Clamp(newPowerFactor, 0.8, 0.9);
                    ghostRider.Power = power * newPowerFactor;

                    // When the main rider's power is zero, the factor has no effect, so a faster
                    // ghost is slowed directly to 85–95% of the main rider's speed.
                    if (ghostRider.Power == 0 && ghostRider.Speed > MainRider.Speed)
                    {
                        newPowerFactor = VTMath.Lerp(-50, 0.85, -10, 0.95, distanceDiff);
                        newPowerFactor = VTMath.Clamp(newPowerFactor, 0.85, 0.95);
                        ghostRider.Speed = MainRider.Speed * newPowerFactor;
                    }

                    continue;
                }

                //ghost rider is behind the main rider
                if (distanceDiff > 10)
                {
                    // Behind by more than 10, the ghost gets more power: 1.1 times at 10 behind,
                    // rising to 1.35 times at 50 behind, so 1.225 times at 30 behind.
                    var newPowerFactor = VTMath.Lerp(10, 1.1, 50, 1.35, distanceDiff);
                    newPowerFactor = VTMath.Clamp(newPowerFactor, 1.1, 1.35);
                    ghostRider.Power = power * newPowerFactor;      //Ghost speeds up, so ride more easily

                    // With zero power, speed is again the lever, and a slower ghost is raised to
                    // 105–115% of the main rider's speed.
                    if (ghostRider.Power == 0 && ghostRider.Speed < MainRider.Speed)
                    {
                        newPowerFactor = VTMath.Lerp(10, 1.05, 50, 1.15, distanceDiff);
                        newPowerFactor = VTMath.Clamp(newPowerFactor, 1.05, 1.15);
                        ghostRider.Speed = MainRider.Speed * newPowerFactor;
                    }

                    continue;
                }
                
                //distanceDiff < 10 and distanceDiff > -10
                if (ghostRider.Power == 0 && power > 0)
                {
                    var newPowerFactor = Random.Range(0.9f, 1.1f);
                    ghostRider.Power = newPowerFactor * Math.Max(power, 100);
                    continue;
                }
            }
        }
    }
}
