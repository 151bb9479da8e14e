/*
 * Keeps a set of ghost riders around the main rider of a route training. Each Update first brings
 * the number of ghosts in line with GhostRidersCount, creating riders through the factory or
 * removing the newest ones, and updates ghostRiders and the training's list together. It then
 * adjusts each ghost's position, speed and power relative to the main rider. Ghosts behind are
 * pushed on, ghosts ahead are held back, and ghosts more than 200 away are moved back near the
 * main rider. When the main rider is a RouteRider, its reality and drafting settings are copied to
 * the ghosts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using PeldaRia.Maths;
using Unity.Mathematics;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Sydenor.UI.Training.GhostRiders
{
    public class GhostRidersController<TRider> : IGhostRidersController where TRider : BaseRouteRider
    {
        /// <summary>
        /// When false, GhostRidersCount is ignored and no ghosts are created or removed. Riders
        /// passed to UpdateGhostRiders are still steered.
        /// </summary>
        private readonly bool allowsGhostRiders;
        private readonly List<GhostRider> ghostRiders = new();

        protected readonly IAssetInstanceManager assetInstanceManager;
        protected readonly IUserAvatarManager userAvatarManager;

        private BaseRouteTraining<TRider> Training { get; }
        protected TRider MainRider => Training.MainRider;

        /// <summary>
        /// The desired number of ghosts. It is applied on the next Update, not when it is set.
        /// </summary>
        public int GhostRidersCount { get; set; }

        public GhostRidersController(BaseRouteTraining<TRider> training, bool allowsGhostRiders)
        {
            Training = training;
            this.allowsGhostRiders = allowsGhostRiders;
            assetInstanceManager = IoC.Get<IAssetInstanceManager>();
            userAvatarManager = IoC.Get<IUserAvatarManager>();
        }

        public virtual void Update()
        {
            UpdateGhostRidersCount();
            UpdateGhostRiders(ghostRiders);
        }

        protected void AddGhostRider(GhostRider rider)
        {
            Training.AddGhostRider(rider);
        }

        private void RemoveGhostRider(int riderId)
        {
            Training.RemoveGhostRider(riderId);
        }

        private void UpdateGhostRidersCount()
        {
            if (!allowsGhostRiders)
                return;
            
            var count = ghostRiders.Count;
            if (GhostRidersCount > count)
            {
                // The factory gets the current and target counts, and every rider it returns is
                // added.
                var ridersToAdd = GhostRidersFactory.CreateRiders(MainRider.Ftp, MainRider.Weight, MainRider.Route,
                    MainRider.RouteMaxSpeed, count, GhostRidersCount, MainRider.AvatarSetup, assetInstanceManager, userAvatarManager);
                // These values are read once, so every new ghost is placed relative to the same
                // main-rider state.
                var currentRouteDistance = MainRider.RouteDistance;
                var mainRiderSpeed = MainRider.Speed;
                var mainRiderPower = MainRider.GetCurrentValue(SydenorAttribute.Power);
                // NaN power becomes 0, so the random scaling below never produces NaN.
                if (double.IsNaN(mainRiderPower))
                {
                    mainRiderPower = 0;
                }
                foreach (var rider in ridersToAdd)
                {
                    AddGhostRider(rider);
                    ghostRiders.Add(rider);

                    // Once the ride has started, new ghosts appear 5 to 14 units ahead, because
                    // the integer Random.Range excludes 15. The position is capped at the route
                    // length.
                    if (currentRouteDistance > 0)
                    {
                        rider.RouteDistance = Math.Min(currentRouteDistance + Random.Range(5, 15),
                            rider.Route.Length);
                    }
                    else
                    {
                        rider.RouteDistance = currentRouteDistance;
                    }

                    // Speed and power are each scaled by a separate random factor between 0.9 and
                    // 1.1 of the main rider's.
                    rider.Speed = Random.Range(0.9f, 1.1f) * mainRiderSpeed;
                    rider.Power = Random.Range(0.9f, 1.1f) * mainRiderPower;
                }
            }
            else if (GhostRidersCount < count)
            {
                // Removes from the end of the list, newest first. For example, count 5 with a
                // target of 3 removes the riders at indexes 4 and 3.
                for (var i = count; i > GhostRidersCount; i--)
                {
                    var ghostRider = ghostRiders[i - 1];
                    ghostRiders.Remove(ghostRider);
                    RemoveGhostRider(ghostRider.Id);
                }
            }
        }

        protected void UpdateGhostRiders(List<GhostRider> ridersToUpdate)
        {
            // A null or empty list is accepted and does nothing.
            if (ridersToUpdate == null || ridersToUpdate.Count == 0)
            {
                return;
            }

            var mainRiderPower = MainRider.GetCurrentValue(SydenorAttribute.Power);
            if (double.IsNaN(mainRiderPower))
            {
                mainRiderPower = 0;
            }
            foreach (var ghostRider in ridersToUpdate)
            {
                // Settings are copied only when the main rider is a RouteRider. A missing drafting
                // controller gives 0, and a missing ride-reality object gives 1.
                if (MainRider is RouteRider routeRider)
                {
                    ghostRider.RealityLevel = routeRider.RealityLevel;
                    ghostRider.DraftingParameter = routeRider.DraftingController?.Factor ?? 0;
                    ghostRider.ForceReductionCoefficient = routeRider.RideReality?.ForceReductionCoefficient ?? 1;
                }
                
                // Cadence follows the power from the previous frame, before this frame's power
                // changes below.
                if (ghostRider.Power == 0)
                {
                    ghostRider.Cadence = 0;
                }
                else
                {
                    ghostRider.Cadence = ghostRider.DefaultCadence;
                }

                // Positive when the ghost is behind the main rider, negative when it is ahead.
                var deltaOffset = MainRider.RouteDistance - ghostRider.RouteDistance;

                if (ghostRider.IsTutorialDraftingRider)
                {
                    // The tutorial ghost eases toward 3 units ahead of the main rider and copies
                    // its speed and power. No other rule applies to it.
                    ghostRider.RouteDistance = Mathf.Lerp((float)ghostRider.RouteDistance, (float)MainRider.RouteDistance + 3.0f, Time.deltaTime * 0.5f);
                    ghostRider.Speed = MainRider.Speed;
                    ghostRider.Power = mainRiderPower;
                }
                else if (Math.Abs(deltaOffset) > 200)
                {
                    // 1 - If the main rider and ghost rider are too far away,
                    //     then reposition ghost rider backwards relative to main rider between 15 and 25 meters
                    ghostRider.RouteDistance = Math.Max(0, MainRider.RouteDistance - Random.Range(15, 25));

                    //     and assign them a different speed between +10 and +20% of main rider speed
                    ghostRider.Speed = Random.Range(1.1f, 1.2f) * MainRider.Speed;
                }
                else if (deltaOffset < -10)
                {
                    // Ghost more than 10 ahead: the multiplier is interpolated from deltaOffset
                    // between -50 and -10 and clamped to 0.8 to 0.9 of the main rider's power.
                    var mult = VTMath.Lerp(-50, 0.8, -10, 0.9, deltaOffset);
                    mult = VTMath.Clamp(mult, 0.8, 0.9);
                    ghostRider.Power = mainRiderPower * mult;

                    // Power can only be 0 here when the main rider's power is 0. In that case, a
                    // ghost that is faster is slowed to 0.85 to 0.95 of the main speed.
                    if (ghostRider.Power == 0 && ghostRider.Speed > MainRider.Speed)
                    {
                        mult = VTMath.Lerp(-50, 0.85, -10, 0.95, deltaOffset);
                        mult = VTMath.Clamp(mult, 0.85, 0.95);
                        ghostRider.Speed = MainRider.Speed * mult;
                    }
                }
                else if (deltaOffset > 10)
                {
                    // Ghost more than 10 behind: the multiplier is interpolated between 10 and 50
                    // and clamped to 1.1 to 1.35 of the main rider's power.
                    var mult = VTMath.Lerp(10, 1.1, 50, 1.35, deltaOffset);
                    mult = VTMath.Clamp(mult, 1.1, 1.35);
                    ghostRider.Power = mainRiderPower * mult;

                    // When the main rider's power is 0, a slower ghost is sped up to 1.05 to 1.15
                    // of the main speed.
                    if (ghostRider.Power == 0 && ghostRider.Speed < MainRider.Speed)
                    {
                        mult = VTMath.Lerp(10, 1.05, 50, 1.15, deltaOffset);
                        mult = VTMath.Clamp(mult, 1.05, 1.15);
                        ghostRider.Speed = MainRider.Speed * mult;
                    }
                }
                else if (ghostRider.Power == 0 && mainRiderPower > 0)
                {
                    // 4 - If there is no correct power, but main rider power is greater than 0,
                    //     then power ghost rider to be as much as main rider with some randomness
                    //     between -10% and +10%
                    var mult = Random.Range(0.9f, 1.1f);
                    // Power has a floor of 100 before scaling. For example, a main rider at 50
                    // gives the ghost 90 to 110. This applies only to ghosts within 10 units.
                    ghostRider.Power = mult * Math.Max(mainRiderPower, 100);
                }
            }
        }
    }
}
