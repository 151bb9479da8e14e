/*
 * Binds one nearby rider to a list-row template. The constructor looks up the row's child elements
 * once, wires an optional click handler, and calls UpdateRider. The owning list calls UpdateRider
 * again with fresh data to restyle the row through USS classes on the background element and to
 * refresh the name, power, distance, badge, avatar and labels. For pace partner riders the row
 * subscribes to target-power changes and plays a timed increase or decrease animation, which the
 * type label reflects. Kudos toggle classes on the background, and the stripe's transition end
 * clears them. Detaching from the panel unsubscribes from the rider and stops any running
 * animation.
 */
using System;
using System.Collections.Generic;
using MPCommon.Messages;
using Sydenor.Backend.Career.Model;
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Utils;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Career;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.NearbyRiders
{
    public class NearbyRiderListItem : UitkTemplateScript
    {
        private readonly VisualElement background;
        private readonly RemoteImage profileImage;
        private readonly LevelBadge levelBadgeImage;
        private readonly Label userName;
        private readonly Label powerValue;
        private readonly Label powerUnit;
        private readonly Label distanceValue;
        private readonly Label distanceUnit;
        private readonly Label typeName;
        private readonly LottieImage animatedIcon;
        private readonly VisualElement kudosAnimatedStripe;
        private readonly VisualElement realityLevelIndicator;
        private readonly Label realityLevelValue;
        private readonly VisualElement classicTrainerIndicator;
        
        /// <summary>
        /// How long the increase/decrease state stays on before the scheduled abort clears it, in
        /// milliseconds, as ExecuteLater expects.
        /// </summary>
        private const int PacePartnerAnimationDurationMs = 6000;
        /// <summary>
        /// Minimum gap in seconds between two pace-partner animations; adjustments arriving sooner
        /// are dropped rather than queued.
        /// </summary>
        private const float PacePartnerAnimationCooldownSec = 10f;

        private const string FollowedClass = "followed";
        private const string LeaderClass = "leader";
        private const string FriendClass = "friend";
        private const string SegmentClass = "segment";
        private const string SegmentClimbClass = "climb";
        private const string SegmentSprintClass = "sprint";
        private const string SegmentRollingClass = "rolling";
        private const string SegmentChallengerClass = "challenger";
        private const string SegmentKomClass = "kom";

        private const string PacePartnerClass = "pace-partner";
        
        private const string PacePartnerIncreaseClass = "increasing";
        private const string PacePartnerDecreaseClass = "decreasing";

        private const string InWorkoutClass = "in-workout";
        private const string InRideClass = "in-ride";
        private const string InGroupRideClass = "in-group-ride";
        private const string InRaceClass = "in-race";

        private const string Kudos1Class = "kudos1";
        private const string Kudos2Class = "kudos2";
        private const string Kudos3Class = "kudos3";
        private const string KudosPlayClass = "kudos-play";

        private const string IncreaseAnimationPath = "Images/Animations/speeding-up";
        private const string DecreaseAnimationPath = "Images/Animations/slowing-down";
        private const string IncreaseFallbackImagePath = "Images/Design3/PacePartners/icon-double-chevron-up";
        private const string DecreaseFallbackImagePath = "Images/Design3/PacePartners/icon-double-chevron-down";
        
        public IRouteRider Rider { get; private set; }
        public int DisplayOrder { get; set; }
        
        /// <summary>
        /// True when none of the four ride-mode classes is on the background, so it only reflects
        /// the current ride mode after SetRideMode or HideRideMode has run.
        /// </summary>
        private bool RideModeIsHidden => !background.ClassListContains(InRideClass) && !background.ClassListContains(InWorkoutClass) &&
                                         !background.ClassListContains(InGroupRideClass) && !background.ClassListContains(InRaceClass);

        /// <summary>
        /// Last rider type passed to UpdateRider, kept so the animation start and abort can
        /// re-evaluate the type label without new data.
        /// </summary>
        private VisualRiderType visualRiderType;
        /// <summary>
        /// Pending item that ends the current pace-partner animation; null until the first
        /// animation, and paused by AbortPacePartnerAnimation.
        /// </summary>
        private IVisualElementScheduledItem pacePartnerAdjustAnimation;

        /// <summary>
        /// Starts at MinValue so the first adjustment always passes the cooldown check; reset
        /// whenever the bound rider changes.
        /// </summary>
        private DateTime lastAnimationTriggeredTime = DateTime.MinValue;
        private readonly Action<int> onClick;

        public NearbyRiderListItem(VisualElement root, IRouteRider rider, OtherRidersPowerUnit unit, int displayOrder, double distanceDifference, VisualRiderType riderType, CareerLevelViewModel level, Action<int> onClick, float realityLevel, 
            NetRiderTrainerType trainerType, RideScreenVariant rideScreenVariant) : base(root)
        {
            this.onClick = onClick;
            background = Root.AssertQ("RiderBackground");
            profileImage = Root.AssertQ<RemoteImage>("ProfileImage");
            levelBadgeImage = Root.AssertQ<LevelBadge>("LevelBadge");
            userName = Root.AssertQ<Label>("UserName");
            powerValue = Root.AssertQ("Power").AssertQ<Label>("Value");
            powerUnit = Root.AssertQ("Power").AssertQ<Label>("Unit");
            distanceValue = Root.AssertQ("Position").AssertQ<Label>("Value");
            distanceUnit = Root.AssertQ("Position").AssertQ<Label>("Unit");
            typeName = Root.AssertQ("TypeBox").AssertQ<Label>("Name");
            animatedIcon = Root.AssertQ<LottieImage>("Animation");
            kudosAnimatedStripe = Root.AssertQ("KudosStripe");
            realityLevelIndicator = Root.AssertQ("RealityLevel");
            realityLevelValue = realityLevelIndicator.AssertQ<Label>("RealityLevelValue");
            classicTrainerIndicator = Root.AssertQ("ClassicTrainer");

            // Without a callback the row is neither focusable nor clickable.
            if (onClick != null)
            {
                Root.focusable = true;
                Root.Clicked(OnClick);
            }
            
            // Falls back to NameShort when the username is null, empty or whitespace.
            if (!string.IsNullOrWhiteSpace(rider.Username))
            {
                userName.text = rider.Username;
            }
            else
            {
                userName.text = rider.NameShort;
            }

            // A zero flex-shrink keeps the flex container from squeezing this row.
            Root.style.flexShrink = 0;
            Root.DeactivateChildrenPicking();

            // Rider is still null here, so this first call always takes the rider-changed branch
            // and subscribes to pace partner events.
            UpdateRider(rider, unit, displayOrder, distanceDifference, riderType, level, realityLevel, trainerType, rideScreenVariant);

            // Ends the kudos animation when the stripe's transition completes; see
            // KudosAnimationFinished.
            kudosAnimatedStripe.RegisterCallback<TransitionEndEvent>(KudosAnimationFinished);
        }

        protected override void OnDetach(DetachFromPanelEvent a)
        {
            // Unsubscribing on detach stops the rider's event from keeping this row alive and
            // animating it while it is off-panel.
            HookOffPacePartnerEvents();
            AbortPacePartnerAnimation();
            
            base.OnDetach(a);
        }

        public void UpdateRider(IRouteRider rider, OtherRidersPowerUnit unit, int displayOrder, double distanceDifference, VisualRiderType riderType, CareerLevelViewModel level, 
            float realityLevel, NetRiderTrainerType trainerType, RideScreenVariant rideScreenVariant)
        {
            // Compared by reference. Only a different rider object unsubscribes the old one, stops
            // its animation, subscribes the new one and resets the cooldown. The same rider with
            // new values just restyles.
            if (rider != Rider)
            {
                // rider changed
                HookOffPacePartnerEvents();
                AbortPacePartnerAnimation();
                
                Rider = rider;
                
                HookOnPacePartnerEvents();

                lastAnimationTriggeredTime = DateTime.MinValue;
            }

            visualRiderType = riderType;
            DisplayOrder = displayOrder;

            // riderType is a flag set, so several of these classes can be on at once. For example,
            // Followed|Friend enables both followed and friend.
            background.EnableInClassList(FollowedClass, (riderType & VisualRiderType.Followed) != 0);
            background.EnableInClassList(LeaderClass, (riderType & VisualRiderType.Leader) != 0);
            background.EnableInClassList(FriendClass, (riderType & VisualRiderType.Friend) != 0);
            // Pr, Virtual, PacePartner and TutorialRider all share the pace-partner styling.
            // AnimatePacePartnerAdjustment only runs while this class is set.
            background.EnableInClassList(PacePartnerClass, (riderType & (VisualRiderType.Pr | VisualRiderType.Virtual | VisualRiderType.PacePartner | VisualRiderType.TutorialRider)) != 0);
            background.EnableInClassList(SegmentClass, (riderType & (VisualRiderType.SegmentUser | VisualRiderType.SegmentQom | VisualRiderType.SegmentKom | 
                VisualRiderType.SegmentChallenger)) != 0);
    
            background.EnableInClassList(SegmentClimbClass, (riderType & VisualRiderType.SegmentClimb) != 0);
            background.EnableInClassList(SegmentSprintClass, (riderType & VisualRiderType.SegmentSprint) != 0);
            background.EnableInClassList(SegmentRollingClass, (riderType & VisualRiderType.SegmentRolling) != 0);
            background.EnableInClassList(SegmentChallengerClass, (riderType & VisualRiderType.SegmentChallenger) != 0);
            // The kom class covers both KOM and QOM holders.
            background.EnableInClassList(SegmentKomClass, (riderType & (VisualRiderType.SegmentQom | VisualRiderType.SegmentKom)) != 0);

            if (!string.IsNullOrWhiteSpace(rider.Username))
            {
                userName.text = rider.Username;
            }
            else
            {
                userName.text = rider.NameShort;
            }

            if ((riderType & VisualRiderType.Followed) != 0)
            {
                // The followed rider shows no distance, and its distance text is left unchanged.
                distanceValue.SetDisplay(false);
                distanceUnit.SetDisplay(false);
            }
            else
            {
                distanceValue.SetDisplay();
                distanceUnit.SetDisplay();

                UpdateDistanceValue(distanceDifference);
            }

            UpdatePowerValue(unit);
            
            // These steps must stay in this order. SetTrainerType reads RideModeIsHidden, which
            // SetRideMode just set. SetRealityLevel runs last because a non-default reality level
            // clears the ride-mode classes and the classic-trainer indicator set before it.
            SetProfileImage(Rider);
            SetLevelBadge(level);
            UpdateTypeLabel(riderType, rider);
            SetRideMode(rider, rideScreenVariant);
            SetTrainerType(trainerType);
            SetRealityLevel(realityLevel);
        }

        private void OnClick()
        {
            // Reports the rider's Id to the owner, not the row itself.
            onClick?.Invoke(Rider.Id);
        }

        private void SetTrainerType(NetRiderTrainerType trainerType)
        {
            // The classic-trainer badge only shows when no ride-mode tag is showing, so the two
            // never appear together.
            classicTrainerIndicator.SetDisplay(trainerType == NetRiderTrainerType.Classic && RideModeIsHidden);
        }
        
        private void SetRealityLevel(float realityLevel)
        {
            // A level of 1 (within float tolerance) is the default and hides the indicator. Any
            // other value replaces the ride-mode and trainer indicators with the percentage.
            if (Mathf.Approximately(realityLevel, 1f))
            {
                realityLevelIndicator.SetDisplay(false);
                return;
            }

            HideRideMode();
            classicTrainerIndicator.SetDisplay(false);
            
            realityLevelIndicator.SetDisplay();
            // For example, 0.75 is shown as "75%".
            realityLevelValue.text = string.Format("{0}%", realityLevel * 100f);
            realityLevelValue.style.backgroundColor = GetRealityLevelBackgroundColor(realityLevel);
        }
        
        private void SetRideMode(IRouteRider rider, RideScreenVariant rideScreenVariant)
        {
            // Only NetRider instances carry a ride mode. Every other rider type gets all ride-mode
            // classes cleared.
            if (rider is not NetRider netRider)
            {
                HideRideMode();
                return;
            }

            // The in-ride tag appears only in the Watch screen variant, while the workout tag
            // appears in any variant. Group ride and race classes are always off here.
            background.EnableInClassList(InRideClass, netRider.RideMode == NetRiderRideMode.Ride && rideScreenVariant == RideScreenVariant.Watch);
            background.EnableInClassList(InWorkoutClass, netRider.RideMode == NetRiderRideMode.Workout);
            background.EnableInClassList(InGroupRideClass, false);
            background.EnableInClassList(InRaceClass, false);
        }

        private void HideRideMode()
        {
            background.EnableInClassList(InRideClass, false);
            background.EnableInClassList(InWorkoutClass, false);
            background.EnableInClassList(InGroupRideClass, false);
            background.EnableInClassList(InRaceClass, false);
        }

        /// <summary>
        /// Picks the background tint for the reality-level badge. Below 1 it blends between two
        /// colors over the range 0.3 to 0.9, and above 1 between two others over 1.1 to 1.5.
        /// InverseLerp clamps, so values outside a range take that range's end color. For example,
        /// 0.6 gives the midpoint of the first pair and 1.3 the midpoint of the second.
        /// </summary>
        private static Color GetRealityLevelBackgroundColor(float realityLevel)
        {
            if (Mathf.Approximately(realityLevel, 1f))
            {
                return Colors.Clear;
            }

            // Written as a negated greater-than, so NaN falls into this branch.
            if (!(realityLevel > 1))
            {
                return Color.Lerp("#53DBAB".FromHex(), "#85C4FF".FromHex(), Mathf.InverseLerp(.3f, .9f, realityLevel));
            }
            else
            {
                return Color.Lerp("#FFB27A".FromHex(), "#DF5E75".FromHex(), Mathf.InverseLerp(1.1f, 1.5f, realityLevel));
            }
        }

        private void HookOnPacePartnerEvents()
        {
            if (!(Rider is PacePartnerRider pacePartnerRider))
            {
                return;
            }
            
            // Only PacePartnerRider exposes the target-power event. Other rider types are never
            // subscribed.
            pacePartnerRider.AdjustingTargetPower += OnPacePartnerAdjustedTargetPower;
        }
        
        private void HookOffPacePartnerEvents()
        {
            if (!(Rider is PacePartnerRider pacePartnerRider))
            {
                return;
            }
            
            pacePartnerRider.AdjustingTargetPower -= OnPacePartnerAdjustedTargetPower;
        }

        private void OnPacePartnerAdjustedTargetPower((float oldTargetPower, float newTargetPower) changeEvent)
        {
            // A strictly higher new target plays the increase animation. Equal or lower plays the
            // decrease one.
            AnimatePacePartnerAdjustment(changeEvent.newTargetPower > changeEvent.oldTargetPower);
        }

        private void AnimatePacePartnerAdjustment(bool increase)
        {
            if (!background.ClassListContains(PacePartnerClass))
            {
                return;
            }
            
            // With a 10 s cooldown, an adjustment 4 s after the last one is ignored. The timestamp
            // is only updated when an animation actually starts.
            if ((DateTime.UtcNow - lastAnimationTriggeredTime).TotalSeconds < PacePartnerAnimationCooldownSec)
            {
                return;
            }

            lastAnimationTriggeredTime = DateTime.UtcNow;

            // Clears any previous state first, so the increase and decrease classes are never both
            // set.
            AbortPacePartnerAnimation();
            
            animatedIcon.SetAnimationAssets(increase ? IncreaseAnimationPath : DecreaseAnimationPath, 
                increase ? IncreaseFallbackImagePath : DecreaseFallbackImagePath);
            // This class must be added before UpdateTypeLabel, which reads it to choose the
            // increasing or decreasing text.
            background.AddToClassList(increase ? PacePartnerIncreaseClass : PacePartnerDecreaseClass);
            
            // The scheduled item calls AbortPacePartnerAnimation, and ExecuteLater below
            // re-schedules it to run after the duration. This clears the classes, icon and label
            // text when the time is up.
            pacePartnerAdjustAnimation = animatedIcon.schedule.Execute(AbortPacePartnerAnimation);
            UpdateTypeLabel(visualRiderType, Rider);
            pacePartnerAdjustAnimation.ExecuteLater(PacePartnerAnimationDurationMs);
        }

        private void AbortPacePartnerAnimation()
        {
            // Pausing keeps an earlier scheduled abort from firing later and cutting a newer
            // animation short.
            pacePartnerAdjustAnimation?.Pause();

            background.RemoveFromClassList(PacePartnerIncreaseClass);
            background.RemoveFromClassList(PacePartnerDecreaseClass);

            animatedIcon.AnimationAsset = null;
            animatedIcon.FallbackImage = null;
            
            // Restores the plain pace-partner label now that the increase/decrease classes are
            // gone.
            UpdateTypeLabel(visualRiderType, Rider);
        }

        public void SignalKudos(KudosType type)
        {
            // If a kudos animation is already playing, the row is reset and the call retries 10 ms
            // later instead of re-adding the classes straight away. This keeps the play class off
            // before it is set again.
            if (background.ClassListContains(KudosPlayClass))
            {
                KudosAnimationFinished(null);
                background.schedule.Execute(() =>
                {
                    SignalKudos(type);
                }).StartingIn(10);
                return;
            }
            
            background.EnableInClassList(KudosPlayClass, true);
            // Exactly one of the three kudos classes matches the type. A type outside these three
            // sets only the play class.
            background.EnableInClassList(Kudos1Class, type == KudosType.Bike);
            background.EnableInClassList(Kudos2Class, type == KudosType.Heart);
            background.EnableInClassList(Kudos3Class, type == KudosType.Flame);
        }

        private void KudosAnimationFinished(TransitionEndEvent e)
        {
            // A null event means a direct call from SignalKudos. Transition ends from any element
            // other than the stripe are ignored.
            if (e != null && e.target != kudosAnimatedStripe)
            {
                return;
            }
            
            ResetKudosAnimation();
        }

        public void ResetKudosAnimation()
        {
            background.RemoveFromClassList(KudosPlayClass);
            background.RemoveFromClassList(Kudos1Class);
            background.RemoveFromClassList(Kudos2Class);
            background.RemoveFromClassList(Kudos3Class);
        }

        /// <summary>
        /// Static, so all rows share it. It maps a Resources path to its texture and also stores
        /// null results, so a path that failed to load is not tried again.
        /// </summary>
        private static readonly Dictionary<string, Texture2D> LocalAvatarCache = new Dictionary<string, Texture2D>();

        private void SetProfileImage(IRouteRider rider)
        {
            Texture2D local = null;
            // Ghost riders use a fixed bundled icon. Pace partners and tutorial riders treat their
            // AvatarUrl as a Resources path. Every other rider has no local path and loads its
            // AvatarUrl remotely.
            string localPath = rider switch
            {
                GhostRider => "Images/Design3/Training/icon-rider-ghost",
                PacePartnerRider => rider.AvatarUrl,
                TutorialRider => rider.AvatarUrl,
                _ => null
            };

            if (localPath != null)
            {
                if (!LocalAvatarCache.TryGetValue(localPath, out local))
                {
                    local = Resources.Load<Texture2D>(localPath);
                    LocalAvatarCache[localPath] = local;
                }
            }
            // The remote URL is used only when no local texture was found. So a pace partner whose
            // AvatarUrl isn't a loadable resource falls back to loading it as a remote URL.
            profileImage.SetImageSource(local == null ? rider.AvatarUrl : null, local);
        }

        private void SetLevelBadge(CareerLevelViewModel badgeData)
        {
            // Without level data the badge is hidden, and its previous level stays set on it.
            levelBadgeImage.visible = badgeData != null;

            if (badgeData == null)
            {
                return;
            }

            levelBadgeImage.SetLevel(badgeData);
        }

        private void UpdatePowerValue(OtherRidersPowerUnit unit)
        {
            var power = Rider.GetCurrentValue(Backend.SydenorAttribute.Power);
            var weight = Rider.Weight;
            var ftp = Rider.Ftp;

            // A braking pace partner shows zero power whatever its current value is.
            if (Rider is PacePartnerRider { IsBraking : true })
            {
                power = 0;
            }

            switch (unit)
            {
                case OtherRidersPowerUnit.PowerPerWeight:
                    // NaN power shows "-". Otherwise power is divided by weight, so 200 W at 80 kg
                    // is formatted from 2.5.
                    powerValue.text = double.IsNaN(power) ? "-" : Units.FormatWkgValue(power / weight);
                    powerUnit.text = global::PeldaRia.Utils.Formatters.UnitFormatter.FormatUnit(global::PeldaRia.Utils.Units.Unit.WattPerKg);
                    break;
                case OtherRidersPowerUnit.Ftp:
                    // Power as a percentage of FTP; for example, 200 W with an FTP of 250 is
                    // formatted from 80.
                    powerValue.text = double.IsNaN(power) ? "-" : Units.FormatFtpValue(power / ftp * 100);
                    powerUnit.text = global::PeldaRia.Utils.Formatters.UnitFormatter.FormatUnit(global::PeldaRia.Utils.Units.Unit.PercentFtp);
                    break;
                default:
                    // Any unit other than these two throws.
                    throw new ArgumentOutOfRangeException(nameof(unit));
            }
        }

        private void UpdateDistanceValue(double distanceDifference)
        {
            // The formatter's result is read as value text at index 0 and unit text at index 1, in
            // the unit system the base template provides.
            var distanceParts = Units.FormatDistanceParts(distanceDifference, UnitSystem);

            distanceValue.text = distanceParts[0];
            distanceUnit.text = distanceParts[1];
        }

        private void UpdateTypeLabel(VisualRiderType riderType, IRouteRider rider)
        {
            // The checks run in priority order, so the first match wins. KOM beats QOM, QOM beats
            // PR, and PR beats segment partner, even though PR riders also carry pace-partner
            // styling. The pace-partner text depends on the animation classes currently on the
            // background.
            if ((riderType & VisualRiderType.SegmentKom) != 0)
            {
                typeName.text = "Segment KOM";
            }
            else if ((riderType & VisualRiderType.SegmentQom) != 0)
            {
                typeName.text = "Segment QOM";
            }
            else if ((riderType & VisualRiderType.Pr) != 0)
            {
                typeName.text = "PR";
            }
            else if ((riderType & VisualRiderType.SegmentChallenger) != 0 || (riderType & VisualRiderType.SegmentUser) != 0)
            {
                typeName.text = I18n.Get("NearbyRidersSegmentPartner");
            }
            else if ((riderType & (VisualRiderType.Virtual | VisualRiderType.PacePartner | VisualRiderType.TutorialRider)) != 0)
            {
                if (background.ClassListContains(PacePartnerIncreaseClass))
                {
                    typeName.text = I18n.Get("NearbyRidersPacePartnerIncreasing");
                }
                else if (background.ClassListContains(PacePartnerDecreaseClass))
                {
                    typeName.text = I18n.Get("NearbyRidersPacePartnerDecreasing");
                }
                else
                {
                    typeName.text = I18n.Get("NearbyRidersPacePartner");
                }
            }
            else if (rider is NetRider netRider)
            {
                typeName.text = GetNetRiderTypeLabel(netRider);
            }
            else
            {
                typeName.text = string.Empty;
            }
        }

        /// <summary>
        /// Ride modes outside these four give an empty label.
        /// </summary>
        private static string GetNetRiderTypeLabel(NetRider netRider) => netRider.RideMode switch
        {
            NetRiderRideMode.Ride => I18n.Get("NearbyRidersInRide"),
            NetRiderRideMode.Workout => I18n.Get("NearbyRidersInWorkout"),
            NetRiderRideMode.GroupRide => I18n.Get("NearbyRidersInGroupRide"),
            NetRiderRideMode.Race => I18n.Get("NearbyRidersInRace"),
            _ => string.Empty
        };
    }
}
