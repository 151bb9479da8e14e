/*
 * Builds one row of a detailed riders list. A view model is filled either from a live route rider
 * or from a finished split result, and DetailedRidersItem binds it to labels, badges and flags in
 * a UI Toolkit template. The constructor looks up the template's child elements once, sets the
 * name and team text, wires a click that reports the rider's LocalId, then calls UpdateRider,
 * which later refreshes reuse with new view models. Missing numbers are carried as NaN and hide
 * their value and unit labels, and a geometry callback hides the row once its bottom passes the
 * parent's content height.
 */
using System;
using ArApp.Bff.Model.Response;
using Sydenor.Backend;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.Model;
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using Sydenor.Backend.Utils;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Career;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.NearbyRiders;
using PeldaRia.Utils.Formatters;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.DetailedRiders
{
    /// <summary>
    /// Snapshot of one rider for a row; after construction only Position and DistanceDifference can
    /// change, through SetPosition and SetDistanceDifference.
    /// </summary>
    public class DetailedRiderItemViewModel
    {
        public int LocalId { get; }
        public string FirebaseUid { get; }
        public string AvatarUrl { get; }
        public string CountryCode { get; }
        public string Team { get; }
        public string Username { get; }
        public string NameShort { get; }
        public string NameLong { get; }
        public double Power { get; }
        public double Speed { get; }
        public double Ftp { get; }
        public double Weight { get; }
        public double RouteDistance { get; }
        public double DistanceDifference { get; private set; }
        public double FinishTime { get; }
        public UserGender Gender { get; }
        public OtherRidersPowerUnit PowerUnit { get; }
        public VisualRiderType RiderType { get; }
        public int Position { get; private set; }
        public int CareerLevelIndex { get; }

        /// <summary>
        /// Is the event CURRENTLY finished
        /// </summary>
        public bool IsFinished => FinishTime < double.MaxValue;

        /// <summary>
        /// Live riders keep their own Id and read Power and Speed from current attribute values.
        /// FinishTime is set to double.MaxValue, so IsFinished is false, and Position and
        /// DistanceDifference stay 0 until set.
        /// </summary>
        public DetailedRiderItemViewModel(IRouteRider rider, OtherRidersPowerUnit powerUnit, VisualRiderType riderType)
        {
            LocalId = rider.Id;
            FirebaseUid = rider.FirebaseUid;
            AvatarUrl = rider.AvatarUrl;
            Team = rider.Team;
            CountryCode = rider.CountryCode;
            NameShort = rider.NameShort;
            NameLong = rider.NameLong;
            Username = rider.Username;
            Gender = rider.Gender;
            CareerLevelIndex = rider.CareerLevelIndex;

            Power = rider.GetCurrentValue(SydenorAttribute.Power);
            Speed = rider.GetCurrentValue(SydenorAttribute.Speed);
            Ftp = rider.Ftp;
            Weight = rider.Weight;
            RouteDistance = rider.RouteDistance;
            FinishTime = double.MaxValue;

            PowerUnit = powerUnit;
            RiderType = riderType;
        }

        /// <summary>
        /// Result rows have no local rider, so LocalId is -1, which is the value the row's click
        /// reports. FinishTime is the result time in seconds, and every live metric is NaN, so the
        /// row hides power and speed.
        /// </summary>
        public DetailedRiderItemViewModel(UserSplitResultContractData result, VisualRiderType riderType,
            double routeLength)
        {
            LocalId = -1;
            FirebaseUid = result.FirebaseUid;
            AvatarUrl = result.UserAvatarUrl;
            Team = result.TeamName;
            CountryCode = result.CountryCode;
            NameShort = result.NameShort;
            NameLong = result.NameLong;
            Username = result.UserName;
            Gender = (UserGender)result.Gender;
            CareerLevelIndex = result.CareerLevelIndex;
            FinishTime = result.Time.TotalSeconds;
            RiderType = riderType;

            RouteDistance = routeLength;
            DistanceDifference = double.NaN;
            Power = double.NaN;
            Speed = double.NaN;
            Ftp = double.NaN;
            Weight = double.NaN;
        }

        public void SetPosition(int position)
        {
            Position = position;
        }

        public void SetDistanceDifference(double distanceDifference)
        {
            DistanceDifference = distanceDifference;
        }

        /// <summary>
        /// Matches by FirebaseUid rather than LocalId, so result rows with LocalId -1 can match
        /// too. A null array returns false. A null entry yields null, which matches only when this
        /// model's FirebaseUid is also null.
        /// </summary>
        public bool IsOneOf(params IRouteRider[] riders)
        {
            return riders != null && Array.Exists(riders, r => r?.FirebaseUid == FirebaseUid);
        }
    }

    /// <summary>
    /// RiderFirebaseUid records which rider the row currently shows. CurrentlyInList is set true on
    /// every UpdateRider and is otherwise changed only from outside.
    /// </summary>
    public class DetailedRidersItem : UitkTemplateScript
    {
        /// <summary>
        /// USS class names switched on the background from the RiderType flags.
        /// </summary>
        private const string FollowedClass = "followed";
        private const string LeaderClass = "leader";
        private const string FriendClass = "friend";

        public string RiderFirebaseUid { get; private set; }
        public bool CurrentlyInList { get; set; }

        private readonly VisualElement background;

        private readonly Label position;
        private readonly RemoteImage profileImage;
        private readonly LevelBadge levelBadgeImage;
        private readonly VisualElement finishedFlag;
        private readonly FlagImage countryFlag;
        private readonly Label speedValue;
        private readonly Label speedUnit;

        private readonly Label powerValue;
        private readonly Label powerUnit;

        private readonly Label distanceValue;
        private readonly Label distanceUnit;

        private readonly CareerManager careerManager;

        public DetailedRidersItem(VisualElement root, DetailedRiderItemViewModel data, CareerManager careerManager,
            Action<int> onClick) : base(root)
        {
            this.careerManager = careerManager;

            background = root.AssertQ("RiderBackground");
            profileImage = root.AssertQ<RemoteImage>("ProfileImage");
            levelBadgeImage = root.AssertQ<LevelBadge>("LevelBadge");
            var userNameField = root.AssertQ<Label>("UserName");

            // Power, Distance and Speed are containers that each hold a Value label and a Unit
            // label.
            powerValue = root.AssertQ("Power").AssertQ<Label>("Value");
            powerUnit = root.AssertQ("Power").AssertQ<Label>("Unit");

            distanceValue = root.AssertQ("Distance").AssertQ<Label>("Value");
            distanceUnit = root.AssertQ("Distance").AssertQ<Label>("Unit");

            speedValue = root.AssertQ("Speed").AssertQ<Label>("Value");
            speedUnit = root.AssertQ("Speed").AssertQ<Label>("Unit");

            position = root.AssertQ<Label>("Position");
            finishedFlag = root.AssertQ("FinishedIcon");
            countryFlag = root.AssertQ<FlagImage>("FlagImage");
            var teamField = root.AssertQ<Label>("Team");

            // Falls back to the short name when the username is empty or whitespace. Name and team
            // are set only here, not in UpdateRider.
            userNameField.text = !string.IsNullOrWhiteSpace(data.Username) ? data.Username : data.NameShort;
            teamField.text = data.Team;

            // A row with flexShrink 0 keeps its full height when the list runs out of space, so
            // overflow is handled by UpdateVisibility hiding rows rather than by squeezing them.
            Root.style.flexShrink = 0;
            Root.RegisterCallback<UnityEngine.UIElements.GeometryChangedEvent>(UpdateVisibility,
                TrickleDown.NoTrickleDown);
            // The lambda captures the constructor's data, so the click keeps reporting this
            // LocalId even after UpdateRider shows another rider.
            SetClickAction(() => { onClick.Invoke(data.LocalId); });
            Root.DeactivateChildrenPicking();

            UpdateRider(data);
        }

        /// <summary>
        /// Makes the root focusable before attaching the handler. A null action leaves the row
        /// without a click.
        /// </summary>
        private void SetClickAction(Action onClick)
        {
            if (onClick == null)
            {
                return;
            }

            Root.focusable = true;
            Root.Clicked(onClick);
        }

        /// <summary>
        /// RiderType is a flags value, so one rider can carry several of the leader, friend and
        /// followed classes. Each class is set on or off explicitly, so a reused row drops styles
        /// left over from its previous rider.
        /// </summary>
        public void UpdateRider(DetailedRiderItemViewModel data)
        {
            RiderFirebaseUid = data.FirebaseUid;
            CurrentlyInList = true;
            background.EnableInClassList(LeaderClass, (data.RiderType & VisualRiderType.Leader) != 0);
            background.EnableInClassList(FriendClass, (data.RiderType & VisualRiderType.Friend) != 0);
            background.EnableInClassList(FollowedClass, (data.RiderType & VisualRiderType.Followed) != 0);

            UpdatePosition(data.Position);
            UpdateSpeedValue(data.Speed);
            UpdateDistanceValue(data, data.DistanceDifference, data.IsFinished);
            UpdatePowerValue(data);

            SetProfileImage(data.AvatarUrl);

            SetLevelBadge(data);
            countryFlag.CountryCode = data.CountryCode;
            // Opacity rather than display hides an empty flag, so the flag keeps its space in the
            // row layout.
            countryFlag.style.opacity = string.IsNullOrEmpty(data.CountryCode) ? 0 : 1;

            finishedFlag.SetDisplay(data.IsFinished);
        }

        /// <summary>
        /// An empty URL leaves the previous image in place.
        /// </summary>
        private void SetProfileImage(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                profileImage.Url = url;
            }
        }

        /// <summary>
        /// The badge is hidden when the career manager returns no level for the index.
        /// </summary>
        private void SetLevelBadge(DetailedRiderItemViewModel rider)
        {
            var level = GetRiderLevel(rider);
            levelBadgeImage.SetDisplay(level != null);
            if (level == null)
            {
                return;
            }

            levelBadgeImage.SetLevel(level);
        }

        /// <summary>
        /// The text is formatted even when power is NaN and the labels are hidden. PowerPerWeight
        /// divides by Weight, so 250 W at 70 kg gives about 3.57. Ftp gives a percentage, so 250 W
        /// over an FTP of 200 gives 125. Any other PowerUnit throws.
        /// </summary>
        private void UpdatePowerValue(DetailedRiderItemViewModel data)
        {
            var power = data.Power;
            if (double.IsNaN(power))
            {
                powerValue.SetDisplay(false);
                powerUnit.SetDisplay(false);
            }
            else
            {
                powerValue.SetDisplay(true);
                powerUnit.SetDisplay(true);
            }

            switch (data.PowerUnit)
            {
                case OtherRidersPowerUnit.PowerPerWeight:
                    powerValue.text = Units.FormatWkgValue(power / data.Weight).ToUpper();
                    powerUnit.text = UnitFormatter.FormatUnit(global::PeldaRia.Utils.Units.Unit.WattPerKg).ToUpper();
                    break;
                case OtherRidersPowerUnit.Ftp:
                    powerValue.text = Units.FormatFtpValue(power / data.Ftp * 100).ToUpper();
                    powerUnit.text = UnitFormatter.FormatUnit(global::PeldaRia.Utils.Units.Unit.PercentFtp).ToUpper();
                    break;
                default:
                    throw new ArgumentOutOfRangeException("PowerUnit");
            }
        }

        /// <summary>
        /// Picks one of three texts. A finished rider shows the finish time with the unit hidden. A
        /// difference of zero or less, 0 included, shows the route distance. A positive difference
        /// shows the gap with a leading plus sign.
        /// </summary>
        private void UpdateDistanceValue(DetailedRiderItemViewModel rider, double distanceDifference, bool isFinished)
        {
            if (isFinished)
            {
                distanceValue.text = global::PeldaRia.Utils.Formatters.TimeFormatter.Format(rider.FinishTime,
                    global::PeldaRia.Utils.Formatters.TimeFormat.Style5);
                distanceUnit.SetDisplay(false);
                return;
            }

            if (distanceDifference <= 0)
            {
                // Index 0 is used as the number and index 1 as the unit.
                var distanceParts = Units.FormatDistanceParts(rider.RouteDistance, UnitSystem);
                distanceValue.text = distanceParts[0].ToUpper();
                distanceUnit.text = distanceParts[1].ToUpper();
                distanceUnit.SetDisplay(true);
            }
            else
            {
                var differenceParts = Units.FormatDistanceParts(distanceDifference, UnitSystem);
                distanceValue.text = $"+{differenceParts[0]}".ToUpper();
                distanceUnit.text = differenceParts[1].ToUpper();
                distanceUnit.SetDisplay(true);
            }
        }

        /// <summary>
        /// As with power, a NaN speed hides both labels but is still passed to the formatter.
        /// </summary>
        private void UpdateSpeedValue(double speed)
        {
            if (double.IsNaN(speed))
            {
                speedValue.SetDisplay(false);
                speedUnit.SetDisplay(false);
            }
            else
            {
                speedValue.SetDisplay(true);
                speedUnit.SetDisplay(true);
            }

            var speedParts = Units.FormatSpeedParts(speed, UnitSystem, 1);
            speedValue.text = speedParts[0].ToUpper();
            speedUnit.text = speedParts[1].ToUpper();
        }

        /// <summary>
        /// -1 means no position and hides the label. Any other value shows with a trailing dot, so
        /// 3 shows as "3.".
        /// </summary>
        private void UpdatePosition(int pos)
        {
            if (pos == -1)
            {
                position.SetDisplay(false);
                return;
            }

            position.SetDisplay(true);
            position.text = $"{pos}.";
        }

        private CareerLevelViewModel GetRiderLevel(DetailedRiderItemViewModel rider)
        {
            return careerManager.GetLeveViewModelByIndex(rider.CareerLevelIndex);
        }

        /// <summary>
        /// Runs on every geometry change. layout is relative to the parent, so a row spanning 260
        /// to 320 inside a parent whose content height is 300 is hidden. A detached row is hidden
        /// as well. visible stops drawing but keeps layout space.
        /// </summary>
        private void UpdateVisibility(GeometryChangedEvent a)
        {
            if (Root.parent == null)
            {
                Root.visible = false;
                return;
            }

            if (Root.layout.yMax > Root.parent.contentRect.height)
            {
                Root.visible = false;
            }
            else
            {
                Root.visible = true;
            }
        }
    }
}
