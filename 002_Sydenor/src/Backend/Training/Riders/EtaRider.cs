/*
 * Drives a pacing rider that follows a simulated power profile along the route and is pulled
 * toward a real rider. The constructor turns the recorded time series into a baseline profile with
 * one sample per second, plus two replays of it at 1.2 and 0.8 times its power. Each update,
 * UpdateCurrentValues moves the rider by reading the profile distance at a time index, and
 * referenceOffset blends between the three profiles. Magnet mode, seek mode and a draft reduction
 * reshape what GetCurrentValue reports. A jump guard snaps the rider back whenever the gap to the
 * real rider changes too fast.
 */
using Sydenor.Backend.Translation;
using Sydenor.Backend.Avatar.Model;
using PeldaRia.Logging;
using PeldaRia.Maths;
using PeldaRia.Trajectories;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.Training.Riders
{
    public class EtaRider : SydenorRider, IRouteRider, IRider
    {
        /// <summary>
        /// Fixed identifier put in FirebaseUid, so every instance carries the same one.
        /// </summary>
        private const string EtaRiderFirebaseUid = "eta-rider-uid";

        // The time interval between AiBuddy time series elements
        private const double ElapsingTimeInterval = 0.1;

        // The chunk size in meters used for time simulations
        private const double ChunkSize = 50;

        // The upper ftp multiplier
        private const double UpperFTPMultiplier = 1.2;

        // The lower ftp multiplier
        private const double LowerFTPMultiplier = 0.8;

        // The power of the magnet mode
        private const double MagnetPower = 0.75;

        // The amount of time in seconds used to lerp from seek mode to normal mode
        private const double AfterSeekLerpTime = 10;

        // The maximum speed difference to start increment the magnet mode timer
        private const double MaxMagnetSpeedDifference = 0.2;

        // The distance the user is drafting the AiBuddy
        private const double FakeDraftDistance = 15;

        // The percent of power user gets drafting the AiBuddy
        private const double FakeDraftMultiplier = 0.75;

        // Safety margin magnitude to be applied to result of speed * deltaTime
        private const double TeleportSafetyMargin = 1.5;

        // The rider that the AiBuddy will try to follow
        private RouteRider realRider;
        
        // Dictionaries that store the time series, key: attribute, value: samples
        private Dictionary<SydenorAttribute, List<double>> timeseries;
        /// <summary>
        /// Profile replayed at 1.2 times the baseline power; read only when referenceOffset is
        /// above 1.
        /// </summary>
        private Dictionary<SydenorAttribute, List<double>> timeseriesUp;
        /// <summary>
        /// Profile replayed at 0.8 times the baseline power; read when referenceOffset is 1 or
        /// below.
        /// </summary>
        private Dictionary<SydenorAttribute, List<double>> timeseriesDown;

        // The reference table that eta simulator experienced
        private double[] timeDistances;
        /// <summary>
        /// Distance column of timeseriesUp, searched by GetTimeIndexAtDistance; it strictly
        /// increases because every simulation step advances at least 0.1 m.
        /// </summary>
        private double[] timeDistancesUp;
        /// <summary>
        /// Distance column of timeseriesDown, with the same ordering as timeDistancesUp.
        /// </summary>
        private double[] timeDistancesDown;

        // The current time index of the AiBuddy on time series
        private double curTimeIndex;
        /// <summary>
        /// Fractional index into timeseriesUp; refreshed only while referenceOffset is above 1, the
        /// only case in which the getters read it.
        /// </summary>
        private double curTimeIndexUp;
        /// <summary>
        /// Fractional index into timeseriesDown; refreshed only while referenceOffset is 1 or
        /// below, matching the branch that reads it.
        /// </summary>
        private double curTimeIndexDown;

        // Flag for enabling magnet mode
        private bool magnetMode;
        // Flag for enabling seek mode
        private bool seekMode;

        // The seconds passed since the AiBuddy taken under control by the MagnetMode
        private double magnetModeTimer;
        // The seconds passed since the AiBuddy taken under control by the SeekMode
        private double seekModeTimer;

        // The power of the AiBuddy's seek mode, increases from 0 to 1 within 10 seconds
        private double seekingPower;

        // The last distance difference between the AiBuddy and the RealRider
        private double lastDistanceDifference;

        // The estimated time that calculated from the starting power profile
        public TimeSpan OrigEtaTime { get; private set; }

        // The reference offset in front and behind of the AiBuddy
        private double referenceOffset = 1;

        // The maximum behind distance
        private float maxBehindDistance = 20;
        
        // The maximum forward distance
        private float maxForwardDistance = 20;

        // The target distance position behind of the RealRider
        private float targetPosition = 4;

        // Flag used to indicate that the AiBuddy has already finished
        private bool alreadyFinished;

        public EtaRider(Settings.EtaRiderSettings settings) : base(settings)
        {
            Username = I18n.Training.Get("aiBuddy", true);
            FirebaseUid = EtaRiderFirebaseUid;

            Gender = settings.Gender;
            Ftp = settings.Ftp;
            Weight = settings.Weight;
            AvatarUrl = settings.AvatarUrl;
            UserColor = settings.UserColor;
            Route = settings.Route;
            AvatarSetup = settings.AvatarSetup;

            realRider = settings.RealRider;
            // PrepareSamples overwrites this with the simulated duration, one second per baseline
            // sample.
            OrigEtaTime = settings.EstimeatedTime;

            // Must come after Route and realRider are assigned, since PrepareSamples reads
            // Route.Length, Route.GetSlope and realRider.PhysicalModel.
            PrepareSamples(settings.Timeseries);
        }

        public int Id
        {
            get => riderId;
            set => riderId = value;
        }

        public Trajectory Route { get; private set; }

        public Route.IRouteMaxSpeed RouteMaxSpeed { get; private set; }

        public double RouteDistance { get; set; }
        public double LapDistance => RouteDistance;

        /// <summary>
        /// Set by UpdateCurrentValues; once true, updates do nothing until BackToStart clears it.
        /// </summary>
        public bool IsAtFinish { get => alreadyFinished; }

        /// <summary>
        /// Always double.MaxValue, so this rider never reports a finish time.
        /// </summary>
        public double FinishTime { get => double.MaxValue; }

        public bool IsBraking => false;
        public bool HiddenInRiderListViews { get; set; } = false;
        public UserAvatarSetup AvatarSetup { get; private set; }
        public override string NameShort => Username;
        public override string NameLong => Username;

        static private readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Resets position, the mode flags and the finish flag. referenceOffset and the Up/Down
        /// indices keep their values.
        /// </summary>
        public void BackToStart()
        {
            RouteDistance = 0;
            curTimeIndex = 0;
            lastDistanceDifference = 0;
            magnetMode = false;
            magnetModeTimer = 0;
            seekMode = false;
            seekModeTimer = 0;
            alreadyFinished = false;
        }

        /// <summary>
        /// Same profile blend as GetCurrentValue but without the draft, magnet or seek adjustments;
        /// UpdateCurrentValues takes Speed from it, so the speed compared with the real rider comes
        /// from the profiles alone.
        /// </summary>
        private double GetCurrentValueUnmodified(SydenorAttribute attribute)
        {
            if (!SupportAttribute(attribute)) return 0;

            // referenceOffset runs from 0 to 2: above 1 it blends baseline toward Up by
            // referenceOffset - 1, otherwise Down toward baseline by referenceOffset. Example: 1.5
            // gives halfway between baseline and Up, 0.25 gives 75% Down and 25% baseline, and 1
            // gives the baseline alone.
            if (referenceOffset > 1)
            {
                return VTMath.Lerp(
                    GetAtributeValueAtTimeIndex(timeseries, attribute, curTimeIndex),
                    GetAtributeValueAtTimeIndex(timeseriesUp, attribute, curTimeIndexUp),
                    referenceOffset - 1);
            }
            else
            {
                return VTMath.Lerp(
                    GetAtributeValueAtTimeIndex(timeseriesDown, attribute, curTimeIndexDown),
                    GetAtributeValueAtTimeIndex(timeseries, attribute, curTimeIndex),
                    referenceOffset);
            }
        }
        
        /// <summary>
        /// Starts from the blended profile value and then applies the draft reduction, magnet mode
        /// and seek mode in that order, so seek mode blends over the magnet-adjusted value.
        /// Distance passes through untouched, which UpdateCurrentValues relies on when it reads the
        /// profile distance.
        /// </summary>
        public override double GetCurrentValue(SydenorAttribute attribute)
        {
            if (!SupportAttribute(attribute)) return 0;

            double value;
            if (referenceOffset > 1)
            {
                value = VTMath.Lerp(
                    GetAtributeValueAtTimeIndex(timeseries, attribute, curTimeIndex),
                    GetAtributeValueAtTimeIndex(timeseriesUp, attribute, curTimeIndexUp),
                    referenceOffset - 1);
            }
            else
            {
                value = VTMath.Lerp(
                    GetAtributeValueAtTimeIndex(timeseriesDown, attribute, curTimeIndexDown),
                    GetAtributeValueAtTimeIndex(timeseries, attribute, curTimeIndex),
                    referenceOffset);
            }

            // Draft reduction touches only Power, and only while the real rider is ahead by less
            // than 18 m (FakeDraftDistance + 3).
            if (attribute == SydenorAttribute.Power &&
                realRider.RouteDistance > RouteDistance &&
                realRider.RouteDistance - RouteDistance < FakeDraftDistance + 3)
            {
                double distanceDiff = realRider.RouteDistance - RouteDistance;
                // The reduction peaks at a 3 m gap. From 3 m to 18 m, power rises from 75% back to
                // 100%; from 0 m to 3 m, it falls from 100% to 75%. Example: a 10.5 m gap gives t
                // = 0.5 and 87.5% of the profile power.
                if (distanceDiff > 3)
                {
                    value = VTMath.Lerp(value * FakeDraftMultiplier, value, (distanceDiff - 3) / FakeDraftDistance);
                }
                else
                {
                    value = VTMath.Lerp(value, value * FakeDraftMultiplier, distanceDiff / 3);
                }
            }

            // Magnet mode moves Power, Speed and Cadence 75% of the way toward the real rider's
            // values.
            if (magnetMode)
            {
                switch (attribute)
                {
                    case SydenorAttribute.Power:
                        double blendValue;
                        // The real rider's PowerSaving is added only when this rider leads by at
                        // most 15 m, that is, while the real rider sits behind it; otherwise the
                        // target is the real rider's NormalizedPower alone.
                        if (realRider.RouteDistance > RouteDistance || RouteDistance - realRider.RouteDistance > FakeDraftDistance)
                        {
                            blendValue = 0;
                        }
                        else
                        {
                            blendValue = realRider.DraftingController.PowerSaving;
                        }

                        value = VTMath.Lerp(value, realRider.NormalizedPower + blendValue, MagnetPower);
                        break;
                    case SydenorAttribute.Speed:
                        value = VTMath.Lerp(value, realRider.Speed, MagnetPower);
                        break;
                    case SydenorAttribute.Cadence:
                        value = VTMath.Lerp(value, realRider.GetCurrentValue(attribute), MagnetPower);
                        break;
                }
            }

            // Seek mode starts at the real rider's value and returns to this rider's own value as
            // seekingPower goes from 0 to 1. Example: at seekingPower 0.3 the result is 70% real
            // rider and 30% own.
            if (seekMode)
            {
                switch (attribute)
                {
                    case SydenorAttribute.Power:
                        value = VTMath.Lerp(realRider.NormalizedPower, value, seekingPower);
                        break;
                    case SydenorAttribute.Speed:
                        value = VTMath.Lerp(realRider.Speed, value, seekingPower);
                        break;
                    case SydenorAttribute.Cadence:
                        value = VTMath.Lerp(realRider.GetCurrentValue(attribute), value, seekingPower);
                        break;
                }
            }

            return value;
        }

        public void SetMultiLap(int lapCount, double lapLength)
        {
        }

        /// <summary>
        /// Checks the keys of the baseline profile, which PrepareSamples fills with Power,
        /// Distance, Speed and Cadence; timeseries stays unset until PrepareSamples has run.
        /// </summary>
        public override bool SupportAttribute(SydenorAttribute attribute)
        {
            return timeseries.ContainsKey(attribute);
        }

        /// <summary>
        /// Builds the profiles in order: first the baseline from the averaged input series, then Up
        /// and Down, because both look up their chunk targets in timeseries and timeDistances. Each
        /// input series needs Speed and Distance keys, which are read by indexer. The input lists
        /// are edited in place.
        /// </summary>
        protected void PrepareSamples(Dictionary<SydenorAttribute, List<double>>[] timeseriesAll)
        {
            // Remove zeros power and distance(using speed as a flag) from the data set
            List<double[]> referenceDistances = new List<double[]>();
            foreach (var serie in timeseriesAll)
            {
                var attributes = serie.Keys.ToList();
                // Collect the speed data
                List<double> speedTS = serie[SydenorAttribute.Speed];
                List<int> removedSpeedIndex = new List<int>();

                // Now remove all speed zero items and store indices for later use
                for (int i = 0; i < speedTS.Count; ++i)
                {
                    if (speedTS[i] == 0)
                    {
                        // Removing an item shifts later items left, so i steps back and the index
                        // recorded is the one in the shortened list. Replaying the indices in the
                        // same order keeps other attributes aligned: speeds [5, 0, 0, 3] record
                        // [1, 1], and removing index 1 twice from another list drops the same two
                        // samples.
                        speedTS.RemoveAt(i);
                        removedSpeedIndex.Add(i);
                        --i;
                    }
                }

                attributes.Remove(SydenorAttribute.Speed);
                foreach (var attribute in attributes)
                {
                    if (attribute == SydenorAttribute.Speed) continue;

                    // Collect the attribute data
                    var ts = serie[attribute];

                    // Check the indexes for removal and remove from each serie
                    for (int i = 0; i < removedSpeedIndex.Count; ++i)
                    {
                        ts.RemoveAt(removedSpeedIndex[i]);
                    }
                }

                // Distance column after removal, kept in the same order as timeseriesAll so
                // GetReferenceValuesAtDistance can pair the two by position.
                referenceDistances.Add(serie[SydenorAttribute.Distance].ToArray());
            }

            // Baseline simulation: a 0.1 s physics loop whose power and cadence are interpolated
            // across 50 m chunks, between values averaged over all input series at each chunk's
            // start and end distances.
            double distance = 0;
            double chunkSize = ChunkSize;
            double speed = 0;
            double chunkStart = 0;
            double trackTime = 0;
            var result = new Dictionary<SydenorAttribute, List<double>>();
            result.Add(SydenorAttribute.Power, new List<double>());
            result.Add(SydenorAttribute.Distance, new List<double>());
            result.Add(SydenorAttribute.Speed, new List<double>());
            result.Add(SydenorAttribute.Cadence, new List<double>());

            GetReferenceValuesAtDistance(
                distance,
                referenceDistances,
                timeseriesAll,
                out double lowerPower,
                out double lowerCadence);

            GetReferenceValuesAtDistance(
                chunkSize,
                referenceDistances,
                timeseriesAll,
                out double upperPower,
                out double upperCadence);

            double power = lowerPower;
            double cadence = lowerCadence;

            while (distance < Route.Length)
            {
                // Records a sample about once per simulated second, when the fractional part of
                // trackTime is under 1/30. Rounding to two decimals first lets an accumulated
                // 0.9999999 count as 1. Sample n therefore sits at n seconds, so a time index
                // equals seconds; the first sample is the starting state at 0 m and 0 m/s.
                if (VTMath.Clamp01(trackTime - Math.Floor(Math.Round(trackTime, 2))) < 1.0 / 30.0)
                {
                    result[SydenorAttribute.Speed].Add(speed);
                    result[SydenorAttribute.Power].Add(power);
                    result[SydenorAttribute.Distance].Add(distance);
                    result[SydenorAttribute.Cadence].Add(cadence);
                }

                var slope = Route.GetSlope(distance);
                var chunkProgress = VTMath.InverseLerp(chunkStart, chunkSize, distance);

                power = VTMath.Lerp(lowerPower, upperPower, chunkProgress);
                cadence = VTMath.Lerp(lowerCadence, upperCadence, chunkProgress);
                speed = realRider.PhysicalModel.CalculateSpeed(speed, power, slope, 0, ElapsingTimeInterval);
                // At least 0.1 m is added per step, so the loop ends even at zero speed and
                // recorded distances strictly increase, as Array.BinarySearch in
                // GetTimeIndexAtDistance needs.
                distance += Math.Max(ElapsingTimeInterval, speed * ElapsingTimeInterval);
                trackTime += ElapsingTimeInterval;

                // Crossing a chunk end shifts the window: the upper values become the lower ones,
                // and the next end is capped at Route.Length. Example: a 120 m route uses chunks
                // 0–50, 50–100 and 100–120, and passing 120 stops the loop.
                if (distance > chunkSize)
                {
                    if (chunkSize >= Route.Length)
                    {
                        break;
                    }

                    chunkStart = chunkSize;
                    lowerPower = upperPower;
                    lowerCadence = upperCadence;
                    chunkSize = Math.Min(chunkSize + ChunkSize, Route.Length);

                    GetReferenceValuesAtDistance(
                        chunkSize,
                        referenceDistances,
                        timeseriesAll,
                        out upperPower,
                        out upperCadence);
                }
            }

            // One sample per second, so the sample count is the duration in seconds; for example,
            // 1834 samples give 30 min 34 s.
            OrigEtaTime = TimeSpan.FromSeconds(result[SydenorAttribute.Distance].Count);
            timeseries = result;
            timeDistances = result[SydenorAttribute.Distance].ToArray();

            result = new Dictionary<SydenorAttribute, List<double>>();
            result.Add(SydenorAttribute.Power, new List<double>());
            result.Add(SydenorAttribute.Distance, new List<double>());
            result.Add(SydenorAttribute.Speed, new List<double>());
            result.Add(SydenorAttribute.Cadence, new List<double>());

            speed = 0;
            trackTime = 0;
            distance = 0;
            chunkStart = 0;
            chunkSize = ChunkSize;
            // Up profile: the same loop, but each chunk target is the baseline power and cadence
            // at the time the baseline reached that chunk end. Power is multiplied by 1.2 and
            // cadence is left unscaled.
            double timeAtChunk = GetTimeIndexAtDistance(timeDistances, chunkSize);

            lowerPower = GetAtributeValueAtTimeIndex(timeseries, SydenorAttribute.Power, 0);
            upperPower = GetAtributeValueAtTimeIndex(timeseries, SydenorAttribute.Power, timeAtChunk);
            lowerCadence = GetAtributeValueAtTimeIndex(timeseries, SydenorAttribute.Cadence, 0);
            upperCadence = GetAtributeValueAtTimeIndex(timeseries, SydenorAttribute.Cadence, timeAtChunk);

            power = lowerPower;
            cadence = lowerCadence;

            while (distance < Route.Length)
            {
                if (VTMath.Clamp01(trackTime - Math.Floor(Math.Round(trackTime, 2))) < 1.0 / 30.0)
                {
                    result[SydenorAttribute.Speed].Add(speed);
                    result[SydenorAttribute.Power].Add(power);
                    result[SydenorAttribute.Distance].Add(distance);
                    result[SydenorAttribute.Cadence].Add(cadence);
                }

                var slope = Route.GetSlope(distance);
                var chunkProgress = VTMath.InverseLerp(chunkStart, chunkSize, distance);

                // Scaled power is recorded on the next pass, so the first Up sample holds the
                // unscaled starting power.
                power = VTMath.Lerp(lowerPower, upperPower, chunkProgress) * UpperFTPMultiplier;
                cadence = VTMath.Lerp(lowerCadence, upperCadence, chunkProgress);
                speed = realRider.PhysicalModel.CalculateSpeed(speed, power, slope, 0, ElapsingTimeInterval);
                distance += Math.Max(ElapsingTimeInterval, speed * ElapsingTimeInterval);
                trackTime += ElapsingTimeInterval;

                if (distance > chunkSize)
                {
                    if (chunkSize >= Route.Length)
                    {
                        break;
                    }

                    chunkStart = chunkSize;
                    lowerPower = upperPower;
                    lowerCadence = upperCadence;
                    chunkSize = Math.Min(chunkSize + ChunkSize, Route.Length);
                    timeAtChunk = GetTimeIndexAtDistance(timeDistances, chunkSize);
                    upperPower = GetAtributeValueAtTimeIndex(timeseries, SydenorAttribute.Power, timeAtChunk);
                    upperCadence = GetAtributeValueAtTimeIndex(timeseries, SydenorAttribute.Cadence, timeAtChunk);
                }
            }

            timeseriesUp = result;
            timeDistancesUp = result[SydenorAttribute.Distance].ToArray();

            result = new Dictionary<SydenorAttribute, List<double>>();
            result.Add(SydenorAttribute.Power, new List<double>());
            result.Add(SydenorAttribute.Distance, new List<double>());
            result.Add(SydenorAttribute.Speed, new List<double>());
            result.Add(SydenorAttribute.Cadence, new List<double>());

            speed = 0;
            trackTime = 0;
            distance = 0;
            chunkStart = 0;
            chunkSize = ChunkSize;
            // Down profile: the Up loop again, with power scaled by 0.8.
            timeAtChunk = GetTimeIndexAtDistance(timeDistances, chunkSize);

            lowerPower = GetAtributeValueAtTimeIndex(timeseries, SydenorAttribute.Power, 0);
            upperPower = GetAtributeValueAtTimeIndex(timeseries, SydenorAttribute.Power, timeAtChunk);
            lowerCadence = GetAtributeValueAtTimeIndex(timeseries, SydenorAttribute.Cadence, 0);
            upperCadence = GetAtributeValueAtTimeIndex(timeseries, SydenorAttribute.Cadence, timeAtChunk);

            power = lowerPower;
            cadence = lowerCadence;

            while (distance < Route.Length)
            {
                if (VTMath.Clamp01(trackTime - Math.Floor(Math.Round(trackTime, 2))) < 1.0 / 30.0)
                {
                    result[SydenorAttribute.Speed].Add(speed);
                    result[SydenorAttribute.Power].Add(power);
                    result[SydenorAttribute.Distance].Add(distance);
                    result[SydenorAttribute.Cadence].Add(cadence);
                }

                var slope = Route.GetSlope(distance);
                var chunkProgress = VTMath.InverseLerp(chunkStart, chunkSize, distance);

                power = VTMath.Lerp(lowerPower, upperPower, chunkProgress) * LowerFTPMultiplier;
                cadence = VTMath.Lerp(lowerCadence, upperCadence, chunkProgress);
                speed = realRider.PhysicalModel.CalculateSpeed(speed, power, slope, 0, ElapsingTimeInterval);
                distance += Math.Max(ElapsingTimeInterval, speed * ElapsingTimeInterval);
                trackTime += ElapsingTimeInterval;

                if (distance > chunkSize)
                {
                    if (chunkSize >= Route.Length)
                    {
                        break;
                    }

                    chunkStart = chunkSize;
                    lowerPower = upperPower;
                    lowerCadence = upperCadence;
                    chunkSize = Math.Min(chunkSize + ChunkSize, Route.Length);
                    timeAtChunk = GetTimeIndexAtDistance(timeDistances, chunkSize);

                    upperPower = GetAtributeValueAtTimeIndex(timeseries, SydenorAttribute.Power, timeAtChunk);
                    upperCadence = GetAtributeValueAtTimeIndex(timeseries, SydenorAttribute.Cadence, timeAtChunk);
                }
            }

            timeseriesDown = result;
            timeDistancesDown = result[SydenorAttribute.Distance].ToArray();
        }

        /// <summary>
        /// For each input series, finds the fractional time index where it reached distance and
        /// reads power and cadence there, with negatives clamped to 0. It then averages over all
        /// series, so 200 W and 240 W yield 220 W. The timeDistances parameter pairs with
        /// timeseriesAll by position and hides the field of the same name. With no series both
        /// averages are 0/0, which is NaN.
        /// </summary>
        private void GetReferenceValuesAtDistance(
            double distance,
            List<double[]> timeDistances,
            Dictionary<SydenorAttribute, List<double>>[] timeseriesAll,
            out double power,
            out double cadence)
        {
            double powerSum = 0;
            double cadenceSum = 0;
            for (int i = 0; i < timeDistances.Count; ++i)
            {
                var serie = timeseriesAll[i];
                var timeDis = timeDistances[i];
                var timeIndexAtChunk = GetTimeIndexAtDistance(timeDis, distance);

                powerSum += Math.Max(0, GetAtributeValueAtTimeIndex(serie, SydenorAttribute.Power, timeIndexAtChunk));
                cadenceSum += Math.Max(0, GetAtributeValueAtTimeIndex(serie, SydenorAttribute.Cadence, timeIndexAtChunk));
            }

            power = powerSum / timeDistances.Count;
            cadence = cadenceSum / timeDistances.Count;
        }

        /// <summary>
        /// Reads a fractional time index by linear interpolation between neighbours; indices at or
        /// below 0 return the first sample, and those past the end return the last. Example: 2.3
        /// gives first = 3 and fraction 0.3, blending 30% from item 2 toward item 3, while 2.0
        /// gives fraction 1, exactly item 2. A missing attribute yields 0.
        /// </summary>
        private double GetAtributeValueAtTimeIndex(Dictionary<SydenorAttribute, List<double>> timeseries, SydenorAttribute atr, double timeIndex)
        {
            if (!timeseries.ContainsKey(atr)) { return 0; }

            var atrTimeseries = timeseries[atr];

            var first = (int)Math.Ceiling(timeIndex);
            if (first <= 0) { return atrTimeseries[0]; }
            if (first >= atrTimeseries.Count) { return atrTimeseries[atrTimeseries.Count - 1]; }

            var fraction = timeIndex - (first - 1);

            return VTMath.Lerp(atrTimeseries[first - 1], atrTimeseries[first], fraction);
        }

        /// <summary>
        /// Inverse of the lookup above: returns the fractional index at which the ascending array
        /// reaches distance. A negative BinarySearch result is complemented to the first larger
        /// item. Example: [0, 5, 12] with 8 gives index 2 and fraction 3/7, about 1.43, and an
        /// exact hit on item i gives i. Distances before the first item return 0; those past the
        /// last return Length - 1.
        /// </summary>
        private double GetTimeIndexAtDistance(double[] timeDistances, double distance)
        {
            int index = Array.BinarySearch(timeDistances, distance);
            if (index < 0) index = ~index;
            if (index == 0) return 0;
            if (index == timeDistances.Length) return timeDistances.Length - 1;

            double fraction = VTMath.InverseLerp(
                timeDistances[index - 1],
                timeDistances[index],
                distance);
            return index + fraction - 1;
        }

        /// <summary>
        /// Each update advances seek blending, moves the time indices, sets RouteDistance by mode
        /// and then Speed. It next updates the magnet timer or referenceOffset, runs the jump
        /// guard, and finally checks for the finish. GetCurrentValue(Distance) is read after the
        /// indices move, so it returns the profile distance one step ahead.
        /// </summary>
        protected override void UpdateCurrentValues(double deltaTime, double deltaTrainingTime)
        {
            if (alreadyFinished)
            {
                return;
            }

            if (seekMode)
            {
                seekModeTimer += deltaTrainingTime;
                // seekingPower ramps linearly and is 0.5 after 5 s; seek mode ends once the timer
                // passes 10 s.
                seekingPower = seekModeTimer / AfterSeekLerpTime;

                if (seekModeTimer > AfterSeekLerpTime)
                {
                    seekMode = false;
                }
            }

            // The index is recomputed from the current position rather than accumulated, so any
            // position set by magnet mode, seek mode or the jump guard carries into the profile.
            // Adding the step moves that many seconds ahead, since each sample is one second: a
            // position at index 12.4 and a 0.5 s step give 12.9.
            curTimeIndex = GetTimeIndexAtDistance(timeDistances, RouteDistance) + deltaTrainingTime;
            if (referenceOffset > 1)
            {
                curTimeIndexUp = GetTimeIndexAtDistance(timeDistancesUp, RouteDistance) + deltaTrainingTime;
            }
            else
            {
                curTimeIndexDown = GetTimeIndexAtDistance(timeDistancesDown, RouteDistance) + deltaTrainingTime;
            }

            if (magnetMode)
            {
                // The magnet target is 4 m ahead of the real rider, clamped so it moves at most
                // 1.2 times the real rider's travel this step. Example: real rider at 100 m doing
                // 10 m/s, step 0.1 s, this rider at 90 m gives a 1.2 m gap, so the target 104 is
                // clamped to 91.2. The final position weights the profile distance 75% and this
                // target 25%.
                double speedGap = realRider.Speed * deltaTrainingTime * UpperFTPMultiplier;

                double magnetModeDist = Math.Clamp(realRider.RouteDistance + targetPosition, RouteDistance - speedGap, RouteDistance + speedGap);

                if (seekMode)
                {
                    // With seek mode also on, the seek distance replaces the plain profile
                    // distance in the same 25/75 blend.
                    var distance = VTMath.Lerp(realRider.RouteDistance + lastDistanceDifference, GetCurrentValue(SydenorAttribute.Distance), seekingPower);
                    RouteDistance = VTMath.Lerp(magnetModeDist, distance, 0.75);
                }
                else
                {
                    RouteDistance = VTMath.Lerp(magnetModeDist, GetCurrentValue(SydenorAttribute.Distance), 0.75);
                }
            }
            else if (seekMode)
            {
                // Seek alone: starts at the real rider's position plus the last accepted gap and
                // fades to the profile distance as seekingPower reaches 1.
                var distance = VTMath.Lerp(realRider.RouteDistance + lastDistanceDifference, GetCurrentValue(SydenorAttribute.Distance), seekingPower);
                RouteDistance = distance;
            }
            else
            {
                RouteDistance = GetCurrentValue(SydenorAttribute.Distance);
            }

            Speed = GetCurrentValueUnmodified(SydenorAttribute.Speed);

            // Speeds count as close when they differ by less than 20% of the real rider's speed,
            // so under 2 m/s at 10 m/s; when the real rider stands still, nothing counts as close.
            var diff = Math.Abs(realRider.Speed - Speed);
            bool isSpeedClose = diff < (realRider.Speed * MaxMagnetSpeedDifference);

            // Magnet mode toggles once magnetModeTimer passes 5 s. While on, the timer grows only
            // while speeds are apart; while off, it grows only while speeds are close and the real
            // rider leads by more than 4 m but less than 20 m. Every other case resets it, so
            // magnet mode stays on for as long as speeds stay close.
            if (magnetMode && !isSpeedClose)
            {
                magnetModeTimer += deltaTrainingTime;
            }
            else if (!magnetMode &
                isSpeedClose &
                realRider.RouteDistance > RouteDistance + targetPosition &
                realRider.RouteDistance - RouteDistance < maxBehindDistance)
            {
                magnetModeTimer += deltaTrainingTime;
            }
            else
            {
                magnetModeTimer = 0.0f;
                // In that reset branch the profile blend also drifts. A real rider more than 20 m
                // ahead raises referenceOffset by 1 per 60 s of training time toward Up, and one
                // more than 20 m behind lowers it toward Down. The result is clamped to 0–2.
                if (realRider.RouteDistance > RouteDistance + maxForwardDistance)
                {
                    referenceOffset += deltaTrainingTime / 60;
                }
                else if (realRider.RouteDistance < RouteDistance - maxBehindDistance)
                {
                    referenceOffset -= deltaTrainingTime / 60;
                }
                referenceOffset = VTMath.Clamp(referenceOffset, 0, 2);
            }

            if (magnetModeTimer > 5.0f)
            {
                magnetModeTimer = 0.0f;
                magnetMode = !magnetMode;
            }

            // Distance difference between sok and realrider
            double distanceDifference = RouteDistance - realRider.RouteDistance;
            // Allowed gap change per second: 60 when the real rider has braking enabled, otherwise
            // 20, then widened by TeleportSafetyMargin.
            double maximumTravelDistance = realRider.IsBrakingEnabled ? 60 : 20;

            // If the distance difference is larger than some threshold, we directly
            // teleport sok to the correct position relative to realrider and start 
            // blending to normal.
            if (Math.Abs(distanceDifference - lastDistanceDifference) > maximumTravelDistance * deltaTrainingTime * TeleportSafetyMargin)
            {
                RouteDistance = realRider.RouteDistance + lastDistanceDifference;
                seekMode = true;
                seekModeTimer = 0;
            }
            else
            {
                lastDistanceDifference = distanceDifference;
            }

            // The rider finishes at the route end, or when the baseline time index reaches the
            // last sample.
            alreadyFinished = RouteDistance >= Route.Length;

            if (!alreadyFinished)
            {
                alreadyFinished = Math.Ceiling(curTimeIndex) >= timeDistances.Length - 1;
            }
        }
    }
}
