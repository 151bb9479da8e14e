/*
 * Manages a group of simulated test riders for a training session, driven by the test-rider values
 * in local user settings. The constructor copies those values into properties. In a performance
 * test it then forces an on-the-start layout and a fixed cadence, and builds the riders through
 * CreateRiders, which can take per-rider data from a config file. Each Update call compares fresh
 * settings with the stored ones, rescales or rebuilds the riders, and in StartSort mode releases
 * queued riders one at a time. Subclasses supply the route, the main rider, and how riders enter
 * and leave the training.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Training;
using Sydenor.Backend.Route.PerformanceTest;
using Sydenor.Backend.Route.TestRider;
using Sydenor.Backend.Training.Physics;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common;
using PeldaRia.Logging;
using NLog;
using PeldaRia.Trajectories;
using PeldaRia.Maths.Spline;
using PeldaRia.Utils;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Training.TestRiders
{
    /// <summary>
    /// The base constructor calls CreateRiders, which reads the abstract Route and MainRider, so
    /// subclass overrides must work from the training field alone, which is assigned before that
    /// call.
    /// </summary>
    public abstract class BaseTestRidersController
    {
        protected readonly ITraining training;
        protected UserSettingsDataLocal userSettings;

        public BaseTestRidersController(ITraining training, UserSettingsDataLocal userSettings)
        {
            this.training = training;
            this.userSettings = userSettings;
            // Resolved before CreateRiders runs, because avatar generation and config sanitizing
            // both use it.
            assetManager = Caliburn.Micro.IoC.Get<IAssetInstanceManager>();

            PerformanceTestMode = userSettings.PerformanceTestMode;

            RidersCount = userSettings.TestRiderCount;
            RiderSpeedSource = userSettings.TestRiderSpeedSource;
            RiderMode = userSettings.TestRiderMode;
            RidersMode = userSettings.TestRidersMode;
            RiderPower = userSettings.TestRiderPower;
            // Settings hold km/h while RiderSpeed is kept in m/s, for example 36 km/h becomes 10
            // m/s; Update converts the same way, so unchanged settings compare equal.
            RiderSpeed = ConvertSpeedToMetersPerSecond(userSettings.TestRiderSpeed);
            RiderCadence = userSettings.TestRiderCadence;
            RiderGender = userSettings.TestRiderGender;

            // These overrides are not written back to settings; Update returns early during a
            // performance test, so they stay in force.
            if (IsPerformanceTestActive)
            {
                RidersMode = TestRidersMode.OnTheStart;
                RiderCadence = 70;
            }

            CreateRiders();
        }

        protected virtual BikePhysicalModelProperties BikeModel => BikePhysicalModelProperties.DefaultRoad;

        protected int RidersCount { get; set; }
        protected TestRiderSpeedSource RiderSpeedSource { get; set; }
        protected int RiderPower { get; set; }
        protected double RiderSpeed { get; set; }

        protected TestRidersMode RidersMode { get; set; }
        protected TestRiderMode RiderMode { get; set; }
        protected TestRiderGender RiderGender { get; set; }

        protected int RiderCadence { get; set; }

        protected PerformanceTestMode PerformanceTestMode { get; }

        protected bool IsPerformanceTestActive => PerformanceTestMode != PerformanceTestMode.None;

        /// <summary>
        /// Does nothing without a route, since no riders exist then, and freezes the configuration
        /// while a performance test is active.
        /// </summary>
        public virtual void Update(UserSettingsDataLocal userSettings)
        {
            if (Route == null || IsPerformanceTestActive)
                return;

            var newRiderMode = userSettings.TestRiderMode;
            var newRidersMode = userSettings.TestRidersMode;
            var newRiderPower = userSettings.TestRiderPower;
            var newRiderSpeed = ConvertSpeedToMetersPerSecond(userSettings.TestRiderSpeed);
            var newRiderCadence = userSettings.TestRiderCadence;
            var newRiderSpeedSource = userSettings.TestRiderSpeedSource;

            // A single call handles all speed-related changes; a RidersMode change inside it
            // rebuilds every rider.
            if (newRiderMode != RiderMode || newRidersMode != RidersMode ||
                newRiderPower != RiderPower || newRiderSpeed != RiderSpeed || newRiderCadence != RiderCadence ||
                newRiderSpeedSource != RiderSpeedSource)
            {
                UpdateRidersSpeedAndPosition(newRiderMode, newRidersMode, newRiderPower, newRiderSpeed, newRiderCadence,
                    newRiderSpeedSource);
            }

            // Only the stored value changes; riders that already exist keep their gender, and
            // riders created later use the new one.
            if (RiderGender != userSettings.TestRiderGender)
                UpdateRidersGender(userSettings.TestRiderGender);

            // Runs after any rebuild above, so a rebuild made with the old count is then grown or
            // trimmed to the new one.
            if (RidersCount != userSettings.TestRiderCount)
                UpdateRidersCount(userSettings.TestRiderCount);

            RiderAdder();
        }

        /// <summary>
        /// Adds at most one queued rider per call, and only when more than riderAddDelay has passed
        /// since the last one; lastRiderAdded starts at MinValue, so the first queued rider goes in
        /// on the first call.
        /// </summary>
        private void RiderAdder()
        {
            if (RidersMode != TestRidersMode.StartSort)
                return;

            if (testRidersToAdd.Count <= 0)
                return;

            var now = DateTime.UtcNow;
            if (now - lastRiderAdded > riderAddDelay)
            {
                var rider = testRidersToAdd.Dequeue();
                AddRider(rider);
                lastRiderAdded = now;
            }
        }

        protected abstract BaseRouteRider MainRider { get; }
        protected abstract Trajectory Route { get; }
        protected abstract Sydenor.Backend.Training.Route.IRouteMaxSpeed RouteMaxSpeed { get; }
        protected abstract void AddRider(TestRider rider);
        protected abstract void RemoveRider(int riderId);

        /// <summary>
        /// Config values take priority over generated defaults. Weight falls back from config to
        /// the main rider to 75. CareerLevel is shifted to a zero-based index (3 becomes 2), and it
        /// becomes -1 without config. With no config, order 0 is named "Test rider 1".
        /// </summary>
        protected TestRider CreateRider(int order, TestRiderConfigData configData = null)
        {
            var riderCurve = TestRiderDataHelper.CreateCurve(RiderMode);
            var gender = configData?.Gender ?? TestRiderDataHelper.GetGender(RiderGender);
            var settings = new TestRiderSettings
            {
                FirebaseUid = Guid.NewGuid().ToString(),
                UserName = configData?.UserName ?? $"Test rider {order + 1}",
                Gender = gender,
                CountryCode = configData?.CountryCode ?? CountryFlagImage.CountryCodes[rng.Next(0, CountryFlagImage.CountryCodes.Length)],
                AvatarUrl = configData?.AvatarUrl,
                CareerLevelIndex = configData?.CareerLevel - 1 ?? -1,
                Route = Route,
                RouteMaxSpeed = RouteMaxSpeed,
                Weight = configData?.Weight ?? MainRider?.Weight ?? 75,
                AvatarSetup = CreateAvatarSetup(),
                BikePhysicalModelProperties = BikeModel,
                PowerSamples = new TestRiderSamples(RiderPower, riderCurve),
                SpeedSamples = new TestRiderSamples(RiderSpeed, riderCurve),
                CadenceSamples = new TestRiderSamples(RiderCadence, riderCurve)
            };

            // By default the speed source comes from settings and route distance is integrated
            // from the rider's own speed.
            var rider = new TestRider(settings)
            {
                SpeedSource = RiderSpeedSource,
                RouteDistanceSource = TestRiderRouteDistanceSource.Speed
            };

            // Each rider copies the main rider's speed and rides in a group ahead of it.
            // offsetPerGroup = (order + 1) / 5 with integer division, so orders 0–3 sit at the
            // main rider's distance, orders 4–8 sit 5 ahead and orders 9–13 sit 10 ahead. The
            // group is computed once and captured by the lambda.
            if (IsPerformanceTestActive)
            {
                rider.SpeedSource = TestRiderSpeedSource.Custom;
                rider.RouteDistanceSource = TestRiderRouteDistanceSource.Custom;

                rider.SpeedFunc = () => MainRider.Speed;

                const int offsetPerGroupMax = 5;
                var offsetPerGroup = (order + 1) / offsetPerGroupMax;
                rider.RouteDistanceFunc = () => MainRider.RouteDistance + offsetPerGroup * offsetPerGroupMax;
            }
            else
            {
                // A config offset keeps the rider at a fixed distance from the main rider, moving
                // at its speed.
                if (configData?.Offset != null)
                {
                    rider.SpeedSource = TestRiderSpeedSource.Custom;
                    rider.RouteDistanceSource = TestRiderRouteDistanceSource.Custom;

                    rider.SpeedFunc        = () => MainRider.Speed;
                    rider.RouteDistanceFunc = () => MainRider.RouteDistance + configData.Offset.Value;
                }
            }

            return rider;

            // Local function: in DefaultPresets mode riders get no avatar setup; otherwise config
            // data wins. "this." is needed to reach the private overload instead of this local
            // function of the same name.
            UserAvatarSetup CreateAvatarSetup()
            {
                if (PerformanceTestMode == PerformanceTestMode.DefaultPresets)
                    return null;

                return configData?.AvatarSetup ?? this.CreateAvatarSetup(order, gender.ConvertGender());
            }
        }

        /// <summary>
        /// The generator is seeded with order, so a given order picks the same parts and colors as
        /// long as the categories and part lists are unchanged. Any exception is logged and the
        /// partly filled setup is returned.
        /// </summary>
        private UserAvatarSetup CreateAvatarSetup(int order, string gender)
        {
            var parts = new UserAvatarSetup();
            var rnd = new Random(order);
            try
            {
                var categories = assetManager.GetCategories();
                foreach (var category in categories)
                {
                    var categoryParts = assetManager.GetCategoryParts(gender, category);
                    var selectedPart = rnd.RandomItem(categoryParts);
                    // RandomItem returns default for a null or empty list, so categories without
                    // parts are logged and skipped.
                    if (Equals(selectedPart, default(PartDetailData)))
                    {
                        Log.Error("Parts problem, no part of type {Category}!", category);
                        continue;
                    }

                    // White is the fallback when the chosen part lists no colors.
                    var colorString = UnityEngine.Color.white.ToUnityColorString();
                    if (selectedPart.AvailableColors?.Colors?.Count > 0)
                        colorString = rnd.RandomItem(selectedPart.AvailableColors.Colors);

                    var partData = new AvatarPart
                    {
                        Id = selectedPart.Id,
                        Category = category,
                        Color = colorString
                    };
                    parts.Parts.Add(partData);
                }
            }
            catch (Exception e)
            {
                Log.Error("Parts exception: {Message}", e.Message);
            }

            return parts;
        }

        /// <summary>
        /// Creates nothing without a route or with a count of zero or less. In ConfigFile
        /// performance mode a missing config aborts creation entirely; in other modes the riders
        /// are generated without config data.
        /// </summary>
        protected void CreateRiders()
        {
            if (Route == null)
                return;

            if (RidersCount <= 0)
                return;

            if (TryLoadConfigFile(out var riderConfigs))
                SanitizeConfigData(riderConfigs);
            else if (PerformanceTestMode == PerformanceTestMode.ConfigFile)
            {
                Log.Warn(
                    "Test riders configuration file is required for selected performance test mode but couldn't be loaded.");
                return;
            }

            for (var order = 0; order < RidersCount; order++)
            {
                // riderConfigs may be null or empty when loading failed. Entries are reused
                // cyclically: with 3 entries and 5 riders, orders 3 and 4 take entries 0 and 1.
                var configData = !riderConfigs.IsNullOrEmpty() ? riderConfigs[order % riderConfigs.Count] : null;
                var rider = CreateRider(order, configData);
                testRiders.Add(rider);
                // In StartSort mode riders wait in the queue for RiderAdder; in other modes they
                // join the training at once. Either way all of them are in testRiders for
                // PrepareTestRiders below.
                if (RidersMode == TestRidersMode.StartSort)
                    testRidersToAdd.Enqueue(rider);
                else
                    AddRider(rider);
            }

            TestRiderDataHelper.PrepareTestRiders(testRiders, RidersMode);
        }

        /// <summary>
        /// Queued riders were never added to the training, so only the others are removed from it.
        /// Resetting lastRiderAdded lets the next queued rider enter immediately.
        /// </summary>
        protected void RemoveAllRiders()
        {
            foreach (var testRider in testRiders)
            {
                if (!testRidersToAdd.Contains(testRider))
                    RemoveRider(testRider.Id);
            }

            testRiders.Clear();
            testRidersToAdd.Clear();
            lastRiderAdded = DateTime.MinValue;
        }

        /// <summary>
        /// New riders are created without config data and prepared one by one with their order and
        /// the new total. Removal goes from the end of the list, so the newest riders leave first.
        /// </summary>
        protected void UpdateRidersCount(int ridersCount)
        {
            RidersCount = ridersCount;

            if (RidersCount > testRiders.Count)
            {
                for (var order = testRiders.Count; order < RidersCount; order++)
                {
                    var rider = CreateRider(order);
                    testRiders.Add(rider);
                    TestRiderDataHelper.PrepareTestRider(rider, RidersMode, order, RidersCount);
                    if (RidersMode == TestRidersMode.StartSort)
                        testRidersToAdd.Enqueue(rider);
                    else
                        AddRider(rider);
                }
            }
            else if (RidersCount < testRiders.Count)
            {
                for (var i = testRiders.Count - 1; i >= RidersCount; i--)
                {
                    var riderToRemove = testRiders[i];
                    testRiders.RemoveAt(i);
                    if (testRidersToAdd.Contains(riderToRemove))
                        testRidersToAdd = new Queue<TestRider>(testRidersToAdd.Where(x => x != riderToRemove));
                    else
                        RemoveRider(riderToRemove.Id);
                }
            }
        }

        /// <summary>
        /// A RidersMode change stores every new value and rebuilds all riders; otherwise each rider
        /// is adjusted in place while the stored values still hold the old settings.
        /// </summary>
        protected void UpdateRidersSpeedAndPosition(TestRiderMode riderMode,
            TestRidersMode ridersMode, int riderPower, double riderSpeed,
            int riderCadence, TestRiderSpeedSource riderSpeedSource)
        {
            if (ridersMode != RidersMode)
            {
                RiderMode = riderMode;
                RidersMode = ridersMode;
                RiderPower = riderPower;
                RiderSpeed = riderSpeed;
                RiderCadence = riderCadence;
                RiderSpeedSource = riderSpeedSource;

                RemoveAllRiders();
                CreateRiders();

                return;
            }

            foreach (var rider in testRiders)
            {
                // Scaling keeps each rider's spread around the setting: moving from 200 to 250 W
                // turns a base of 180 into 225. A direct assignment is used when the old setting
                // is 0 or the rider's base is not positive, since a ratio would be undefined or
                // stay at zero.
                if (RiderPower != riderPower)
                {
                    var powerSamples = rider.GetSamples(SydenorAttribute.Power);
                    if (RiderPower == 0 || powerSamples.BaseValue <= 0)
                        powerSamples.BaseValue = riderPower;
                    else
                        powerSamples.BaseValue *= (double) riderPower / RiderPower;
                }

                if (RiderSpeed != riderSpeed)
                {
                    var speedSamples = rider.GetSamples(SydenorAttribute.Speed);
                    if (RiderSpeed == 0 || speedSamples.BaseValue <= 0)
                        speedSamples.BaseValue = riderSpeed;
                    else
                        speedSamples.BaseValue *= riderSpeed / RiderSpeed;
                }

                if (RiderCadence != riderCadence)
                {
                    var cadenceSamples = rider.GetSamples(SydenorAttribute.Cadence);
                    if (RiderCadence == 0 || cadenceSamples.BaseValue <= 0)
                        cadenceSamples.BaseValue = riderCadence;
                    else
                        cadenceSamples.BaseValue *= (double) riderCadence / RiderCadence;
                }

                // Each sample set gets its own newly created curve for the new mode.
                if (RiderMode != riderMode)
                {
                    rider.GetSamples(SydenorAttribute.Power).Curve =
                        TestRiderDataHelper.CreateCurve(riderMode);

                    rider.GetSamples(SydenorAttribute.Speed).Curve =
                        TestRiderDataHelper.CreateCurve(riderMode);

                    rider.GetSamples(SydenorAttribute.Cadence).Curve =
                        TestRiderDataHelper.CreateCurve(riderMode);
                }

                if (RiderSpeedSource != riderSpeedSource)
                    rider.SpeedSource = riderSpeedSource;
            }

            // Stored only after the loop, because the loop compares against the old values.
            RiderMode = riderMode;
            RidersMode = ridersMode;
            RiderPower = riderPower;
            RiderSpeed = riderSpeed;
            RiderCadence = riderCadence;
            RiderSpeedSource = riderSpeedSource;
        }

        protected void UpdateRidersGender(TestRiderGender riderGender)
        {
            RiderGender = riderGender;
        }

        private double ConvertSpeedToMetersPerSecond(double kmh)
        {
            return UnitConverter.ConvertSpeed(kmh, Unit.KilometersPerHour, Unit.MetersPerSecond);
        }

        /// <summary>
        /// The performance config path is passed only during a performance test; otherwise null is
        /// passed. Returns false for null, empty or failing loads, and items may then be null or
        /// empty.
        /// </summary>
        private bool TryLoadConfigFile(out List<TestRiderConfigData> items)
        {
            try
            {
                var configFilePath =
                    IsPerformanceTestActive ? TestRiderDataHelper.TestRidersPerformanceConfigFilePath : null;
                items = TestRiderDataHelper.LoadTestRidersConfig(configFilePath);
                if (items == null)
                {
                    Log.Info("Test riders config file not found.");
                    return false;
                }

                if (items.Count == 0)
                {
                    Log.Info("Test riders config file is empty.");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.Warn("Failed to load test riders config file: " + ex.Message);
                items = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Fills a missing part color with the first color that part offers, or "ffffff" when it
        /// offers none.
        /// </summary>
        private void SanitizeConfigData(List<TestRiderConfigData> items)
        {
            foreach (var item in items)
            {
                var avatarParts = item.AvatarSetup?.Parts;
                if (avatarParts == null)
                    continue;

                foreach (var part in avatarParts)
                {
                    if (part.Color == null)
                    {
                        var partData = assetManager.GetPartData(part.Category, part.Id);
                        part.Color = partData?.AvailableColors?.Colors?.FirstOrDefault() ?? "ffffff";
                    }
                }
            }
        }

        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private readonly List<TestRider> testRiders = new();
        /// <summary>
        /// Not readonly, because UpdateRidersCount replaces the queue when it drops a queued rider.
        /// </summary>
        private Queue<TestRider> testRidersToAdd = new();
        private DateTime lastRiderAdded = DateTime.MinValue;
        private readonly TimeSpan riderAddDelay = TimeSpan.FromSeconds(2);
        protected IAssetInstanceManager assetManager;
        /// <summary>
        /// Shared generator for country codes, unseeded unlike the per-order avatar generator.
        /// </summary>
        private readonly Random rng = new();
    }

    static class RngUtils
    {
        /// <summary>
        /// Returns default(T) for a null or empty list; otherwise picks an index uniformly from 0
        /// to Count - 1.
        /// </summary>
        public static T RandomItem<T>(this Random me, IList<T> collection)
        {
            if (collection == null || collection.Count == 0)
                return default(T);
            else
                return collection[me.Next(0, collection.Count)];
        }
    }
}
