using System;
using System.Collections.Generic;
using System.Linq;
using MPCommon.Messages;
using Sydenor.Backend.Challenge.Models;
using Sydenor.Backend.Event.Model;
using Sydenor.Backend.LongTermChallenge.Model;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Translation;
using Sydenor.Backend.TrialChallenge.Model;
using Sydenor.Backend.Utils;
using Sydenor.Backend.WeeklyGoal.Model;
using Sydenor.UI.Common.Formatting.Views;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Formatting
{
    /// <summary>
    /// A static class containing various formatter classes for handling API response values.
    /// </summary>
    public static class ApiBaseFormatters
    {
        /// <summary>
        /// A value formatter that handles 'None' API responses with a placeholder icon.
        /// </summary>
        public class Placeholder : ApiValueFormatter
        {
            /// <summary>
            /// Always displays empty text, so only the icon shows.
            /// </summary>
            public override string GetFormattedValue() => string.Empty;

            /// <summary>
            /// There is no value, and "None" serves as the label key.
            /// </summary>
            public Placeholder() : base(null, "None", "Images/Design3/ValueIcons/icon-yes")
            {
            }
        }

        /// <summary>
        /// A value formatter for formatting distance values from API responses, includes an appropriate icon and formats the value based on the specified unit system.
        /// </summary>
        /// <param name="value">The value representing the distance in API response.</param>
        public class Distance : ApiValueFormatter
        {
            public override string GetFormattedValue() => Units.FormatDistance(GetDouble(Value), UnitSystem);

            public Distance(double value) : base(value, "RouteDetailTableDistanceLabel",
                "Images/Design3/ValueIcons/icon-distance")
            {
            }
        }

        public class EventDistance : ApiDataFormatter<EventTileViewModel>
        {
            /// <summary>
            /// The total event distance is laps times the distance per lap. For example, 3 laps of
            /// 10,000 m format as 30,000 m in the user's unit system.
            /// </summary>
            public override string GetFormattedValue() => Units.FormatDistance(Data.Laps * Data.DistanceMeters, UnitSystem);

            public EventDistance(EventTileViewModel value) 
                : base(value, "RouteDetailTableDistanceLabel", "Images/Design3/ValueIcons/icon-distance")
            {
            }
        }
        
        public class EventDistanceDetailed : ApiDataFormatter<EventHeaderViewModel>
        {
            public override string GetFormattedValue()
            {
                // The total distance is laps times the route length. A missing route counts as 0
                // m, so the distance still formats instead of throwing.
                string value = Units.FormatDistance(Data.Laps * (Data.Route?.DistanceMeters ?? 0d), UnitSystem);
                // The lap-count suffix appears only for more than one lap. Zero or one lap shows
                // the bare distance.
                return Data.Laps <= 1 ? value : $"{value} ({I18n.Get("EventDetailHeaderNumberOfLapsText", Data.Laps)})";
            }

            public EventDistanceDetailed(EventHeaderViewModel value) 
                : base(value, "RouteDetailTableDistanceLabel", "Images/Design3/ValueIcons/icon-distance")
            {
            }
        }

        /// <summary>
        /// A value formatter for TSS value, includes an appropriate icon.
        /// </summary>
        /// <param name="value">The value representing the TSS value in API response.</param>
        public class Tss : ApiValueFormatter
        {
            public Tss(float value) : base(value, "WorkoutDetailTableTssLabel", "Images/Design3/ValueIcons/icon-tss")
            {
            }
        }

        /// <summary>
        /// A value formatter for IF value.
        /// </summary>
        /// <param name="value">The value representing the IF value in API response.</param>
        public class If : ApiValueFormatter
        {
            public If(float value) : base(value, "WorkoutDetailTableIfLabel")
            {
            }
        }

        /// <summary>
        /// A value formatter for formatting climb values from API responses, includes an appropriate icon and formats the value based on the specified unit system.
        /// </summary>
        /// <param name="value">The value representing the elevation in API response.</param>
        public class Climb : ApiValueFormatter
        {
            public override string GetFormattedValue() => Units.FormatClimb(GetDouble(Value), UnitSystem);

            public Climb(int value) : base(value, "RouteDetailTableElevationLabel",
                "Images/Design3/ValueIcons/icon-elevation")
            {
            }
        }

        /// <summary>
        /// A value formatter for formatting slope values from API responses, includes an appropriate icon.
        /// </summary>
        /// <param name="value">The value representing the slope in API response.</param>
        public class Slope : ApiValueFormatter
        {
            public override string GetFormattedValue() => Units.FormatSlope(GetDouble(Value));

            public Slope(double value) : base(value, "RouteDetailTableSlopeLabel",
                "Images/Design3/ValueIcons/icon-slope-avg")
            {
            }
        }

        /// <summary>
        /// A value formatter for formatting coins values from API responses, includes an appropriate icon and formats the value as an integer.
        /// </summary>
        /// <param name="value">The value representing the number of coins in API response.</param>
        public class Coins : ApiValueFormatter
        {
            /// <summary>
            /// Defaults to Exact because that is the first enum member.
            /// </summary>
            private FormatStyle formatStyle;
            
            public enum FormatStyle {Exact, LessOrEqual, OneCoinTextMutedIconWhite, OneCoinTagIcon}
            
            /// <summary>
            /// Returns the same instance so the style can be chained onto the constructor.
            /// </summary>
            public Coins Style(FormatStyle style)
            {
                formatStyle = style;
                return this;
            }
            
            public override string GetFormattedValue()
            {
                // LessOrEqual shows the amount as an upper bound through a translated text. The
                // default Exact style prefixes a plus sign, for example 1234 becoming "+1,234"
                // with culture grouping.
                if (formatStyle == FormatStyle.LessOrEqual)
                {
                    return I18n.Get("EventUserCoinsUpTo", GetInt(Value).ToString("N0"));
                }
                return "+" + GetInt(Value).ToString("N0");
            }

            public override UIRect CreateValueView(Transform transform, LabelStyle style, Color textColor,
                bool showIcon = true, float iconHeight = -1, Color iconColor = default, IconPosition iconPosition = IconPosition.Left)
            {
                // The caller's textColor is ignored in favour of the yellow colour given in the
                // constructor. The icon defaults to 32 only when no non-negative height is passed.
                var muted = formatStyle == FormatStyle.OneCoinTextMutedIconWhite;
                return base.CreateValueView(transform, style, muted ? Consts.Colors.Design3.Text.Muted : TextColor, showIcon, iconHeight < 0 ? 32f : iconHeight, muted ? Color.white : iconColor, iconPosition);
            }
            
            public Coins(int value) : base(value, "RouteDetailTableCoinsLabel", "Images/Design3/ValueIcons/icon-coin",
                Consts.Colors.Design3.NonContextual.JonquilYellow.Default)
            {
            }
        }
        
        public class Points : ApiValueFormatter
        {
            public override string GetFormattedValue()
            {
                // The value always gets a plus sign, even when it is zero.
                return "+" + GetInt(Value).ToString("N0");
            }

            public override UIRect CreateValueView(Transform transform, LabelStyle style, Color textColor,
                bool showIcon = true, float iconHeight = -1, Color iconColor = default, IconPosition iconPosition = IconPosition.Left)
            {
                // Points always draw in the muted text colour whatever textColor the caller
                // passes. No label key is set, so only the trophy icon identifies the value.
                return base.CreateValueView(transform, style, Consts.Colors.Design3.Text.Muted, showIcon, iconHeight < 0 ? 32f : iconHeight, iconColor, iconPosition);
            }
            
            public Points(int value) : base(value, null, "Images/Design3/Achievements/icon-trophy")
            {
            }
        }

        /// <summary>
        /// A value formatter for coins per minute values from API responses, includes an appropriate icon and formats the value as an integer.
        /// </summary>
        /// <param name="value">The value representing the number of coins per minute in API response.</param>
        public class CoinsPerMinute : ApiValueFormatter
        {
            /// <summary>
            /// The value renders as a signed per-minute rate, for example 12 becoming "+12/min".
            /// </summary>
            public override string GetFormattedValue() => $"+{GetInt(Value):N0}/min";

            public override UIRect CreateValueView(Transform transform, LabelStyle style, Color textColor,
                bool showIcon = true, float iconHeight = -1, Color iconColor = default, IconPosition iconPosition = IconPosition.Left)
            {
                // All caller styling arguments are ignored here. The label always uses the
                // constructor's yellow, with an image-label layout spacing of 8.
                return CreateImageLabel(transform, style, TextColor, -1, default, 8);
            }

            public CoinsPerMinute(int value) : base(value, "RouteDetailTableCoinsLabel",
                "Images/Design3/ValueIcons/icon-coin", Consts.Colors.Design3.NonContextual.JonquilYellow.Default)
            {
            }
        }

        /// <summary>
        /// A value formatter for formatting country code values from API responses, formats the value with the corresponding country flag image.
        /// </summary>
        /// <param name="value">The value representing the country code in API response.</param>
        public class CountryCode : ApiValueFormatter
        {
            private readonly bool useFullCountryName;
            
            public override string GetFormattedValue()
            {
                // Matches the two-letter code case-insensitively. An unknown code gives null
                // country text, while the flag sprite is still requested with the raw value.
                CountryIso3166 country = CountryIso3166
                    .Countries.FirstOrDefault(country => string.Equals(country.TwoLetterCode, (string)Value, StringComparison.OrdinalIgnoreCase));

                // The flag decides between the translated full country name and the three-letter
                // code.
                return useFullCountryName ? country?.Translate() : country?.ThreeLetterCode;
            }
            
            /// <summary>
            /// The flag image is built from the raw stored code, not from the matched country.
            /// </summary>
            public override Sprite CreateSprite() => CountryFlagImage.CreateSprite((string)Value);
            
            public override UIRect CreateValueView(Transform transform, LabelStyle style, Color textColor,
                bool showIcon = true, float iconHeight = -1, Color iconColor = default, IconPosition iconPosition = IconPosition.Left)
            {
                // Passes the caller's colour through and only fills in the default 32 icon height.
                return base.CreateValueView(transform, style, textColor, showIcon, iconHeight < 0 ? 32f : iconHeight, iconColor, iconPosition);
            }
            
            public CountryCode(string value, bool useFullCountryName = true) : base(value, "RouteDetailTableCountryLabel")
            {
                this.useFullCountryName = useFullCountryName;
            }
        }
        
        public class Rating : ApiValueFormatter
        {
            public override UIRect CreateValueView(Transform transform, LabelStyle style, Color textColor, bool showIcon = true,
                float iconHeight = -1, Color iconColor = new Color(), IconPosition iconPosition = IconPosition.Left)
            {
                // The value holds either a float alone or a (rating, count) tuple, depending on
                // the constructor. Any other value leaves the view unset.
                RatingView view = UIRect.Create<RatingView>(transform, GetType().ToString());
                
                if (Value is Tuple<float, int> valueAndCount)
                {
                    view.Set(valueAndCount.Item1, valueAndCount.Item2);
                }
                else if (Value is float valueOnly)
                {
                    view.Set(valueOnly);
                }

                return view;
            }

            public Rating(float value) : base(value, "RouteDetailTableRatingLabel")
            {
            }
            
            public Rating(float value, int count) : base(new Tuple<float, int>(value, count), "RouteDetailTableRatingLabel")
            {
            }
        }

        /// <summary>
        /// A value formatter for formatting online users values from API responses, includes an appropriate icon and formats the value as an integer with a color indicating positive status.
        /// </summary>
        /// <param name="value">The value representing the number of online users in API response.</param>
        public class OnlineUsers : ApiValueFormatter
        {
            public override UIRect CreateValueView(Transform transform, LabelStyle style, Color textColor,
                bool showIcon = true, float iconHeight = -1, Color iconColor = default, IconPosition iconPosition = IconPosition.Left)
            {
                // The text and icon both use the positive colour with a 32 icon and spacing 16,
                // whatever styling the caller passes.
                return CreateImageLabel(transform, style, Consts.Colors.Design3.Semantic.Positive800, 32f, Consts.Colors.Design3.Semantic.Positive800, 16);
            }
            
            public OnlineUsers(int value) : base(value, "RouteDetailTableOnlineRidersLabel",
                "Images/Design3/RouteDetail/icon-user-bigger", Consts.Colors.Design3.Semantic.Positive800)
            {
            }
        }

        public class RegisteredUsers : ApiValueFormatter
        {
            public RegisteredUsers(int value) : base(value, "RegisteredUsersLabel", "Images/Design3/ValueIcons/icon-user-check")
            {
            }

            /// <summary>
            /// The string overload lets callers pass text that is already formatted in place of a
            /// number.
            /// </summary>
            public RegisteredUsers(string value) : base(value, "RegisteredUsersLabel", "Images/Design3/ValueIcons/icon-user-check")
            {
            }
        }

        /// <summary>
        /// A value formatter for formatting video quality values from API responses, formats the value based on the available video quality options.
        /// </summary>
        public class VideoQuality : ApiDataFormatter<RouteTableViewModel>
        {
            public override string GetFormattedValue()
            {
                var qualityList = new List<string>();

                // A null or empty video set both take the no-video branch. When the set has
                // videos, "AR" comes before the resolution, as in "AR, 4K".
                if (Data.VideoSet?.Count > 0)
                {
                    if (Data.IsAr)
                    {
                        qualityList.Add("AR");
                    }

                    if (Data.VideoSet.Count > 0)
                    {
                        // Only the highest quality in the set decides the label. For example,
                        // videos of 720, 1080 and 2160 give "4K".
                        int maxQuality = Data.VideoSet.Max(video => video.Quality);
                        switch (maxQuality)
                        {
                            // The arms are tried in order, so exactly 1440 lands here as 2K. Only
                            // values above 1440 reach the 4K arm.
                            case > 1080 and <= 1440:
                                qualityList.Add("2K");
                                break;
                            case >= 1440:
                                qualityList.Add("4K");
                                break;
                            // Only exactly 1080 can reach this arm. A maximum below 1080 adds no
                            // quality entry, so a non-AR route with only low-quality videos yields
                            // an empty string.
                            case >= 1080:
                                qualityList.Add("HD");
                                break;
                        }
                    }
                }
                else
                {
                    qualityList.Add(I18n.Get("RouteDetailTableNoVideoLabel"));
                }

                // Entries are joined with ", ". One entry gives no separator, and an empty list
                // gives an empty string.
                return string.Join(", ", qualityList);
            }

            public VideoQuality(RouteTableViewModel value) : base(value, "RouteDetailTableVideoQualityLabel")
            {
            }
        }

        /// <summary>
        /// A value formatter for formatting ftp value.
        /// </summary>
        /// <param name="value">The value representing the ftp in API response.</param>
        public class Ftp : ApiValueFormatter
        {
            /// <summary>
            /// Appends " %" after the formatted value, so the value is treated as a percentage.
            /// </summary>
            public override string GetFormattedValue() => Units.FormatFtpValue(GetDouble(Value)) + " %";

            public Ftp(float value) : base(value, "WorkoutDetailTableAverageFtpLabel")
            {
            }
        }

        /// <summary>
        /// A value formatter for formatting power values from API responses, includes an appropriate icon.
        /// </summary>
        /// <param name="value">The value representing the power in API response.</param>
        public class Power : ApiValueFormatter
        {
            public override string GetFormattedValue() =>
                Units.FormatPower(GetDouble(Value));

            public Power(double value) : base(value, "PowerLabel", "Images/Design3/ValueIcons/icon-power")
            {
            }
        }

        /// <summary>
        /// A value formatter for formatting power range values, including an appropriate icon.
        /// </summary>
        /// <param name="startValue">The starting value of the range.</param>
        /// <param name="endValue">The ending value of the range.</param>
        public class PowerRange : ApiBaseFormatter
        {
            private readonly double startValue;
            private readonly double endValue;

            /// <summary>
            /// Both ends go to one range formatter. No Value is stored, so this formatter derives
            /// from the base formatter rather than the value formatter.
            /// </summary>
            public override string GetFormattedValue() => Units.FormatPowerRange(startValue, endValue);

            public PowerRange(double startValue, double endValue) :
                base("PowerLabel", "Images/Design3/ValueIcons/icon-power")
            {
                this.startValue = startValue;
                this.endValue = endValue;
            }
        }

        /// <summary>
        /// A class that formats cadence values with a cadence icon.
        /// </summary>
        public class Cadence : ApiValueFormatter
        {
            public override string GetFormattedValue() => Units.FormatCadence(GetDouble(Value));

            public Cadence(double value) : base(value, "CadenceLabel", "Images/Design3/ValueIcons/icon-cadence")
            {
            }
        }


        /// <summary>
        /// A value formatter for formatting power w/kg values from API responses, includes an appropriate icon.
        /// </summary>
        /// <param name="value">The value representing the power w/kg in API response.</param>
        public class PowerWkg : ApiValueFormatter
        {
            public override string GetFormattedValue() => Units.FormatWkg(GetDouble(Value));

            public PowerWkg(double value) : base(value, "PowerLabel", "Images/Design3/ValueIcons/icon-power")
            {
            }
        }

        /// <summary>
        /// Abstract class representing formatting of time values.
        /// </summary>
        public abstract class Time : ApiValueFormatter
        {
            /// <summary>
            /// Each subclass supplies only its label key and icon. The number passed in is
            /// formatted by the shared time formatter.
            /// </summary>
            public override string GetFormattedValue() => TimeFormatter.Format(GetDouble(Value));

            public Time(double value, string localazyKey, string icon) : base(value, localazyKey, icon)
            {
            }
        }

        /// <summary>
        /// A value formatter for formatting estimated time values, includes an appropriate icon.
        /// </summary>
        /// <param name="value">The value representing the estimated time in API response.</param>
        public class EstimatedTime : Time
        {
            public EstimatedTime(double value) : base(value, "EtaLabel", "Images/Design3/ValueIcons/icon-eta")
            {
            }
        }

        /// <summary>
        /// A value formatter for formatting athlete best time values, includes an appropriate icon.
        /// </summary>
        /// <param name="value">The value representing the athlete best time in API response.</param>
        public class PersonalBest : Time
        {
            public PersonalBest(double value) : base(value, "PersonalBestLabel", "Images/Design3/ValueIcons/icon-pb-time")
            {
            }
        }

        /// <summary>
        /// A value formatter for formatting duration values, includes an appropriate icon.
        /// </summary>
        /// <param name="value">The value representing the duration in API response.</param>
        public class Duration : Time
        {
            public Duration(double value) : base(value, "DurationLabel", "Images/Design3/ValueIcons/icon-duration")
            {
            }
        }

        public class ApproxDuration : Time
        {
            public override string GetFormattedValue()
            {
                // Replaces exact time formatting with approximate duration text, while keeping the
                // label and icon of Duration.
                return TimeTextHelper.GetApproxDurationText(GetDouble(Value));
            }

            public ApproxDuration(double value) : base(value, "DurationLabel", "Images/Design3/ValueIcons/icon-duration")
            {
            }
        }

        /// <summary>
        /// A value formatter for formatting joined tag values, includes an appropriate icon and color.
        /// </summary>
        public class Joined : ApiValueFormatter
        {
            public override UIRect CreateValueView(Transform transform, LabelStyle style, Color textColor, bool showIcon = true, float iconHeight = -1, Color iconColor = new Color(), IconPosition iconPosition = IconPosition.Left)
            {
                // Text and icon share one green colour, overriding the caller's colours. The icon
                // falls back to height 32 when none is given.
                return base.CreateValueView(transform, style, Consts.Colors.Design3.NonContextual.Eucalyptus.Default, showIcon, iconHeight < 0 ? 32f : iconHeight, Consts.Colors.Design3.NonContextual.Eucalyptus.Default, iconPosition);
            }

            /// <summary>
            /// The stored value is text already translated when the constructor runs.
            /// </summary>
            public Joined() : base(I18n.Get("JoinedTag"), "JoinedTag", "Images/Design3/ValueIcons/icon-yes")
            {
            }
        }

        /// <summary>
        /// A value formatter for formatting done tag values, includes an appropriate icon and color.
        /// </summary>
        public class Done : ApiValueFormatter
        {
            public override UIRect CreateValueView(Transform transform, LabelStyle style, Color textColor, bool showIcon = true, float iconHeight = -1, Color iconColor = new Color(), IconPosition iconPosition = IconPosition.Left)
            {
                // Uses the same green for text and icon as Joined.
                return base.CreateValueView(transform, style, Consts.Colors.Design3.NonContextual.Eucalyptus.Default, showIcon, iconHeight < 0 ? 32f : iconHeight, Consts.Colors.Design3.NonContextual.Eucalyptus.Default, iconPosition);
            }

            public Done() : base(I18n.Get("DoneTag"), "DoneTag", "Images/Design3/ValueIcons/icon-yes")
            {
            }
        }

        /// <summary>
        /// A value formatter for formatting locked tag values, includes an appropriate icon and color.
        /// </summary>
        public class Locked : ApiValueFormatter
        {
            public override UIRect CreateValueView(Transform transform, LabelStyle style, Color textColor,
                bool showIcon = true, float iconHeight = -1, Color iconColor = new Color(),
                IconPosition iconPosition = IconPosition.Left)
            {
                // Text and icon are muted regardless of the caller's colours.
                return base.CreateValueView(transform, style, Consts.Colors.Design3.Text.Muted, showIcon,
                    iconHeight < 0 ? 32f : iconHeight, Consts.Colors.Design3.Text.Muted, iconPosition);
            }

            public Locked() : base(I18n.Get("LockedTag"), "LockedTag", "Images/Design3/Tiles/icon-lock")
            {
            }
        }
        
        /// <summary>
        /// A value formatter for formatting segment count values, includes an appropriate icon.
        /// </summary>
        /// <param name="value">The value representing the segment count in API response.</param>
        public class SegmentCount : ApiValueFormatter
        {
            public SegmentCount(int value) : base(value, "SegmentCountLabel", "Images/Design3/ValueIcons/icon-yes-circle")
            {
            }
        }
        
        /// <summary>
        /// A value formatter for formatting challenge progress values, includes an appropriate icon.
        /// </summary>
        /// <param name="value">The value representing the challenge progress in API response.</param>
        public class ChallengeProgress : ApiValueFormatter
        {
            public override string GetFormattedValue()
            {
                // A null or wrongly typed value gives an empty string rather than an exception.
                if (Value is not ChallengeItem challenge)
                {
                    return string.Empty;
                }
                
                // A lone progressable segment shows a percentage, for example 0.456 giving "46 %".
                // In every other case, including zero segments, the display is finished over
                // total, such as "2/5" or "0/0".
                if (challenge.ChallengeSegments.Count == 1 && challenge.ChallengeSegments.First().IsProgressable())
                {
                    var progress = challenge.ChallengeSegments.First().GetProgress();
                    return $"{MathF.Round(progress * 100)} %";
                }

                return $"{challenge.ChallengeSegments.Count(x => x.Finished)}/{challenge.ChallengeSegments.Count}";
            }

            public ChallengeProgress(ChallengeItem value) : base(value, "ProgressLabel", "Images/Design3/ValueIcons/icon-yes-circle")
            {
            }
        }

        /// <summary>
        /// A value formatter for formatting long term challenge progress as completed stages out of all stages.
        /// </summary>
        public class LongTermChallengeProgress : ApiValueFormatter
        {
            public override string GetFormattedValue()
            {
                if (Value is not LongTermChallengeData challenge)
                {
                    return string.Empty;
                }

                // Completed stages come from the user's stage data, but the total comes from the
                // challenge's stage list. The two lists are counted separately, for example "3/7".
                return $"{challenge.UserData.Stages.Count(x => x.HasCompleted)}/{challenge.Stages.Count}";
            }

            public LongTermChallengeProgress(LongTermChallengeData data) : base(data, "ProgressLabel", "Images/Design3/ValueIcons/icon-yes-circle")
            {
            }
        }

        /// <summary>
        /// A value formatter for formatting weekly goals progress as completed goals out of all goals.
        /// </summary>
        public class WeeklyGoalsProgress : ApiValueFormatter
        {
            public override string GetFormattedValue()
            {
                // Only a List of WeeklyGoalData is accepted, and anything else shows as empty. An
                // empty list shows "0/0".
                if (Value is not List<WeeklyGoalData> goals)
                {
                    return string.Empty;
                }

                return $"{goals.Count(x => x.IsComplete())}/{goals.Count}";
            }

            public WeeklyGoalsProgress(List<WeeklyGoalData> value) : base(value, "ProgressLabel", "Images/Design3/ValueIcons/icon-yes-circle")
            {
            }
        }

        /// <summary>
        /// A value formatter for formatting trial challenge progress as completed tasks out of all tasks.
        /// </summary>
        public class TrialChallengeProgress : ApiValueFormatter
        {
            public override string GetFormattedValue()
            {
                if (Value is not TrialChallengeItem challenge)
                {
                    return string.Empty;
                }

                // Counts completed tasks over all tasks, for example "2/4". A value of the wrong
                // type shows as empty.
                return $"{challenge.Tasks.Count(task => task.IsCompleted)}/{challenge.Tasks.Count}";
            }

            public TrialChallengeProgress(TrialChallengeItem value) : base(value, "ProgressLabel", "Images/Design3/ValueIcons/icon-yes-circle")
            {
            }
        }
        
        /// <summary>
        /// A value formatter for formatting progressable segment progress values, includes an appropriate icon.
        /// </summary>
        /// <param name="value">The value representing the progressable segment progress in API response.</param>
        public class SegmentsProgress : ApiValueFormatter
        {
            public SegmentsProgress(string value) : base(value, "ProgressLabel", "Images/Design3/ValueIcons/icon-yes-circle")
            {
            }
        }

        /// <summary>
        /// A value formatter for formatting experience values from API responses, includes an appropriate icon and color, and formats the value with a positive sign.
        /// </summary>
        /// <param name="value">The value representing the experience in API response.</param>
        public class Experience : ApiValueFormatter
        {
            /// <summary>
            /// Concatenates a plus sign with the raw value, with no number grouping, for example
            /// "+250".
            /// </summary>
            public override string GetFormattedValue() => "+" + Value;
            
            public override UIRect CreateValueView(Transform transform, LabelStyle style, Color textColor,
                bool showIcon = true,
                float iconHeight = -1, Color iconColor = default, IconPosition iconPosition = IconPosition.Left)
            {
                // The caller's textColor is replaced by the green passed to the constructor.
                return base.CreateValueView(transform, style, TextColor, showIcon, iconHeight < 0 ? 32f : iconHeight, iconColor, iconPosition);
            }

            public Experience(int value) : base(value, "ExperienceLabel", "Images/Design3/ValueIcons/icon-xp",
                Consts.Colors.Design3.NonContextual.Eucalyptus.Default)
            {
            }
        }

        public class Calendar : ApiValueFormatter
        {
            public override string GetFormattedValue()
            {
                // Any value that is not a TimeSpan shows as an empty string instead of throwing.
                if (Value is not TimeSpan timeSpan)
                {
                    return string.Empty;
                }

                // The unit grows with the span and every count rounds up. For example, 3.2 days
                // gives 4 days, 20 days gives 3 weeks (20/7 = 2.86), and 90 days gives 3 months.
                // Exactly 14 days already counts in weeks (2), and exactly 60 days counts in
                // months (2).
                if (timeSpan < TimeSpan.FromDays(14))
                {
                    return I18n.Get("TimeToTextAbbreviationDays", Mathf.CeilToInt((float)timeSpan.TotalDays));
                }
                
                return timeSpan < TimeSpan.FromDays(60) 
                    ? I18n.Get("TimeToTextAbbreviationWeeks", Mathf.CeilToInt((float)timeSpan.TotalDays / 7)) 
                    : I18n.Get("TimeToTextAbbreviationMonths", Mathf.CeilToInt((float)timeSpan.TotalDays / 30));
            }
            
            public Calendar(TimeSpan value) : base(value, "DurationLabel", "Images/Design3/ValueIcons/icon-calendar")
            {
            }
        }
        
        public class Workload : ApiValueFormatter
        {
            public override string GetFormattedValue()
            {
                // Hours per week round up, for example 4.2 giving 5.
                return I18n.Get("TrainingPlanTileViewWorkloadHoursPerWeek", Mathf.CeilToInt((float)GetDouble(Value)));
            }

            public Workload(double value) : base(value, "AverageWorkloadLabel", "Images/Design3/ValueIcons/icon-duration")
            {
            }
        }
        
        public class EventRoute : ApiValueFormatter
        {
            public EventRoute(string value) : base(value, "EventDetailHeaderRouteTitle")
            {
            }
        }
        
        public class ByAuthor : ApiValueFormatter
        {
            public ByAuthor(string value) : base(value, "EventDetailHeaderByAuthorTitle")
            {
            }
        }
        
        public class SmartTrainers : ApiValueFormatter
        {
            /// <summary>
            /// The label is translated when the constructor runs and stored as the value. No label
            /// key is passed.
            /// </summary>
            public SmartTrainers() : base(I18n.Get("EventDetailHeaderSmartTrainersText"), iconUrl:
                "Images/Design3/RouteDetail/icon-smart-trainer")
            {
            }
        }
        
        public class AllTrainers : ApiValueFormatter
        {
            public AllTrainers() : base(I18n.Get("EventDetailHeaderAllTrainersText"), iconUrl:
                "Images/Design3/RouteDetail/icon-bicycle-athletic")
            {
            }
        }
        
        public class Secured : ApiValueFormatter
        {
            /// <summary>
            /// Password-protected events show the protected text, and all others show the private
            /// text. Both use the lock icon.
            /// </summary>
            public Secured(bool passwordSecured) : base(passwordSecured
                ? I18n.Get("EventDetailHeaderProtectedTitle")
                : I18n.Get("EventDetailHeaderPrivateTitle"), iconUrl: "Images/Design3/RouteDetail/icon-lock")
            {
            }
        }
    }
}
