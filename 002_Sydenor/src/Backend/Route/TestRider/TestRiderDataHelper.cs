/*
 * Sets up simulated test riders for a route. GetGender and CreateCurve turn rider options into a
 * user gender and a LinearSpline of factors, PrepareTestRiders places each rider on its route by
 * index and, in group modes, scales its power and speed samples, and LoadTestRidersConfig reads
 * rider profiles from a semicolon-separated file in Unity's persistent data folder. Every random
 * choice draws from the one shared Rng. Riders need a Route before they are prepared, and since
 * preparing multiplies sample base values, preparing a rider twice compounds the scaling.
 */
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using PeldaRia.Backend.Utils;
using PeldaRia.Maths;
using PeldaRia.Maths.Spline;
using PeldaRia.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Sydenor.Backend.Route.TestRider
{
    using TestRider = Sydenor.Backend.Training.Riders.TestRider;

    public static class TestRiderDataHelper
    {
        public static readonly string TestRidersConfigFilePath = Path.Combine(UnityEngine.Application.persistentDataPath, "test_riders.csv");
        public static readonly string TestRidersPerformanceConfigFilePath = Path.Combine(UnityEngine.Application.persistentDataPath, "test_riders_performance.csv");
        
        private static readonly Random Rng = new Random();

        public static UserGender GetGender(TestRiderGender gender)
        {
            switch (gender)
            {
                case TestRiderGender.Male:
                    return UserGender.Male;
                case TestRiderGender.Female:
                    return UserGender.Female;
                case TestRiderGender.Random:
                    // A uniform draw above 0.5 gives Female, so each gender comes out about half
                    // the time.
                    return Rng.NextDouble() > 0.5 ? UserGender.Female : UserGender.Male;
                default:
                    return UserGender.Male;
            }
        }

        public static LinearSpline CreateCurve(TestRiderMode mode)
        {
            switch (mode)
            {
                case TestRiderMode.Constant:
                    return CreateConstantCurve();
                case TestRiderMode.ConstantRandom:
                    return CreateConstantRandomCurve();
                case TestRiderMode.Natural:
                    return CreateNaturalCurve();
                default:
                    // Modes without a curve give null, which callers must allow for.
                    return null;
            }
        }

        public static void PrepareTestRiders(List<TestRider> riders, TestRidersMode mode)
        {
            for (int i = 0, cnt = riders.Count; i < cnt; i++)
            {
                // The count is read once and passed with the index, so the uniform and group modes
                // can place a rider by its rank in the whole list.
                PrepareTestRider(riders[i], mode, i, cnt);
            }
        }

        public static void PrepareTestRider(TestRider rider, TestRidersMode mode, int index, int riderCount)
        {
            var routeLength = rider.Route.Length;

            switch (mode)
            {
                case TestRidersMode.OnTheStart:
                    rider.SetRouteDistance(0);
                    break;
                case TestRidersMode.UniformDistribution:
                    // Riders are spaced evenly from the start: a 1000-long route with 4 riders
                    // gives a step of 250 and positions 0, 250, 500 and 750, so no rider starts at
                    // the end.
                    var distance = routeLength / riderCount;
                    rider.SetRouteDistance(index * distance);
                    break;
                case TestRidersMode.RandomDistribution:
                    rider.SetRouteDistance(Rng.NextDouble(0, routeLength));
                    break;
                case TestRidersMode.StartSort:
                    rider.SetRouteDistance(0);
                    break;
                
                case TestRidersMode.GroupSplit1:
                    PrepareGroupSplit1(rider, routeLength, index, riderCount);
                    break;
                case TestRidersMode.GroupSplit2:
                    PrepareGroupSplit2(rider, routeLength, index, riderCount);
                    break;
                case TestRidersMode.GroupMerge1:
                    PrepareGroupMerge1(rider, routeLength, index, riderCount);
                    break;
                case TestRidersMode.GroupMerge2:
                    PrepareGroupMerge2(rider, routeLength, index, riderCount);
                    break;
                default:
                    rider.SetRouteDistance(0);
                    break;
            }
        }

        /// <summary>
        /// A missing file gives null and an empty file an empty list. Every column read below is
        /// required, so a file without one throws KeyNotFoundException; only Offset may be absent.
        /// </summary>
        public static List<TestRiderConfigData> LoadTestRidersConfig(string filePath = null)
        {
            Dictionary<string, List<string>> csv = ParseCsvToDictionary(filePath ?? TestRidersConfigFilePath);

            if (csv == null) return null;

            var testRidersConfigData = new List<TestRiderConfigData>();

            // An empty dictionary means the file had no lines; a header-only file passes and
            // yields zero riders.
            if (csv.Count <= 0) return testRidersConfigData;

            var user_name = csv["UserName"];
            var gender_id = csv["GenderId"];
            var weight = csv["Weight"];
            var country_code = csv["CountryCode"];
            var avatar_url = csv["AvatarUrl"];
            var career_level = csv["CareerLevel"];
            var preset_id = csv["PresetId"];
            var body_type = csv["BodyType"];
            var body_color = csv["BodyColor"];
            var jersey = csv["Jersey"];
            var bibs = csv["Bibs"];
            var helmet = csv["Helmet"];
            var shoes = csv["Shoes"];
            var glasses = csv["Glasses"];
            var gloves = csv["Gloves"];
            var socks = csv["Socks"];
            var watch = csv["Watch"];
            var wheels = csv["Wheels"];
            var frame = csv["Frame"];
            var hair = csv["Hair"];
            var head = csv["Head"];

            csv.TryGetValue("Offset", out var offset);

            for (var i = 0; i < user_name.Count; i++)
            {
                // Thirteen parts are built per rider, and only the body carries a color.
                var parts = new List<AvatarPart>()
                {
                    new() {Id = body_type[i], Category = "body", Color = body_color[i]},
                    new() {Id = jersey[i], Category = "jersey", Color = null},
                    new() {Id = bibs[i], Category = "bibs", Color = null},
                    new() {Id = helmet[i], Category = "helmet", Color = null},
                    new() {Id = shoes[i], Category = "shoes", Color = null},
                    new() {Id = glasses[i], Category = "glasses", Color = null},
                    new() {Id = gloves[i], Category = "gloves", Color = null},
                    new() {Id = socks[i], Category = "socks", Color = null},
                    new() {Id = watch[i], Category = "watch", Color = null},
                    new() {Id = wheels[i], Category = "wheels", Color = null},
                    new() {Id = frame[i], Category = "frame", Color = null},
                    new() {Id = hair[i], Category = "hair", Color = null},
                    new() {Id = head[i], Category = "head", Color = null},
                };
                
                var setup = new UserAvatarSetup
                {
                    PresetId = preset_id[i],
                    Parts = parts
                };

                var data = new TestRiderConfigData
                {
                    UserName = user_name[i],
                    Gender = int.Parse(gender_id[i]) == 2 ? UserGender.Female : UserGender.Male,
                    Weight = ParserUtils.ParseDouble(weight[i]),
                    CountryCode = country_code[i],
                    AvatarUrl = avatar_url[i],
                    CareerLevel = int.Parse(career_level[i]),
                    AvatarSetup = setup,
                    Offset = TryGetValue(offset, i, out var off) ? ParserUtils.ParseDouble(off) : null
                };

                testRidersConfigData.Add(data);
            }

            return testRidersConfigData;
        }

        private static LinearSpline CreateConstantCurve()
        {
            var curve = new LinearSpline();
            // Two points at the same height give a flat factor of 1 from time 0 to 30.
            curve.AddPoint(0, 1);
            curve.AddPoint(30, 1);

            return curve;
        }

        private static LinearSpline CreateConstantRandomCurve()
        {
            // One factor between 0.9 and 1.1 is drawn per curve, so each rider keeps a steady
            // level that differs from the others.
            var r = Rng.NextDouble(0.9, 1.1);

            var curve = new LinearSpline();
            curve.AddPoint(0, r);
            curve.AddPoint(30, r);

            return curve;
        }

        private static LinearSpline CreateNaturalCurve()
        {
            // Seven points at sixths of a random length tt start, cross the middle and end at p;
            // r1 and r2 are added in the first half and subtracted in the second, so a looped
            // curve has no jump. With tt = 60, p = 1, r1 = 0.02 and r2 = 0.1 the points are (0,
            // 1), (10, 1.02), (20, 1.1), (30, 1), (40, 0.98), (50, 0.9) and (60, 1).
            var tt = Rng.NextDouble(30, 90);
            var p = Rng.NextDouble(0.9, 1.1);
            var r1 = Rng.NextDouble(-0.05, 0.05);
            var r2 = Rng.NextDouble(-0.15, 0.15);

            var curve = new LinearSpline();
            curve.AddPoint(0 * tt, p);
            curve.AddPoint(1 / 6d * tt, p + r1);
            curve.AddPoint(1 / 3d * tt, p + r2);
            curve.AddPoint(1 / 2d * tt, p);
            curve.AddPoint(2 / 3d * tt, p - r1);
            curve.AddPoint(5 / 6d * tt, p - r2);
            curve.AddPoint(1 * tt, p);

            return curve;
        }

        /// <summary>
        /// Forms two groups around the route midpoint: indices below riderCount / 2, with integer
        /// division, start within 50 behind it at half power and speed, and the rest start within
        /// 50 ahead at one and a half times, so the front group pulls away. With 5 riders, indices
        /// 0 and 1 are behind and 2 to 4 ahead.
        /// </summary>
        private static void PrepareGroupSplit1(TestRider rider, double routeLength, int index, int riderCount)
        {
            var d = routeLength / 2;
            var d1 = 50; // random distribution

            // GetSamples may give null, and each sample set is scaled only when present.
            var powerSamples = rider.GetSamples(SydenorAttribute.Power);
            var speedSamples = rider.GetSamples(SydenorAttribute.Speed);

            
            if (index < riderCount / 2)
            {
                rider.SetRouteDistance(Rng.NextDouble(d - d1, d));

                if (powerSamples != null)
                    powerSamples.BaseValue *= 0.5;
                if (speedSamples != null)
                    speedSamples.BaseValue *= 0.5;   
            }
            else
            {
                rider.SetRouteDistance(Rng.NextDouble(d, d + d1));

                if (powerSamples != null)
                    powerSamples.BaseValue *= 1.5;
                if (speedSamples != null)
                    speedSamples.BaseValue *= 1.5;
            }
        }

        /// <summary>
        /// Every rider but the last waits just behind the midpoint at half power and speed; the
        /// last starts exactly at the midpoint at one and a half times, so a single rider breaks
        /// away.
        /// </summary>
        private static void PrepareGroupSplit2(TestRider rider, double routeLength, int index, int riderCount)
        {
            var d = routeLength / 2;
            var d1 = 50; // random distribution

            var powerSamples = rider.GetSamples(SydenorAttribute.Power);
            var speedSamples = rider.GetSamples(SydenorAttribute.Speed);

            
            if (index < riderCount - 1)
            {
                rider.SetRouteDistance(Rng.NextDouble(d - d1, d));

                if (powerSamples != null)
                    powerSamples.BaseValue *= 0.5;
                if (speedSamples != null)
                    speedSamples.BaseValue *= 0.5;   
            }
            else
            {
                rider.SetRouteDistance(d);
                    
                if (powerSamples != null)
                    powerSamples.BaseValue *= 1.5;
                if (speedSamples != null)
                    speedSamples.BaseValue *= 1.5;
            }
        }

        /// <summary>
        /// Indices below riderCount / 2 start within 25 of a point 50 before the midpoint at one
        /// and a half times power and speed, and the rest within 25 of a point 50 after it at half,
        /// so the groups close up. On a 1000-long route the ranges are 425 to 475 and 525 to 575.
        /// </summary>
        private static void PrepareGroupMerge1(TestRider rider, double routeLength, int index, int riderCount)
        {
            var d1 = 50; // random distribution
            var d2_0 = routeLength / 2 - d1; // start distribution
            var d2_1 = routeLength / 2 + d1; // end distribution

            var powerSamples = rider.GetSamples(SydenorAttribute.Power);
            var speedSamples = rider.GetSamples(SydenorAttribute.Speed);

            if (index < riderCount / 2)
            {
                rider.SetRouteDistance(Rng.NextDouble(d2_0 - d1 / 2, d2_0 + d1 / 2));

                if (powerSamples != null)
                    powerSamples.BaseValue *= 1.5;
                if (speedSamples != null)
                    speedSamples.BaseValue *= 1.5;
                
            } else
            {
                rider.SetRouteDistance(Rng.NextDouble(d2_1 - d1 / 2, d2_1 + d1 / 2));

                if (powerSamples != null)
                    powerSamples.BaseValue *= 0.5;
                if (speedSamples != null)
                    speedSamples.BaseValue *= 0.5;
            }
        }

        /// <summary>
        /// All riders but the last start in the rear range and are sped up; the last starts exactly
        /// 50 past the midpoint at half power and speed, so the group catches one rider.
        /// </summary>
        private static void PrepareGroupMerge2(TestRider rider, double routeLength, int index, int riderCount)
        {
            var d1 = 50; // random distribution
            var d2_0 = routeLength / 2 - d1; // start distribution
            var d2_1 = routeLength / 2 + d1; // end distribution

            var powerSamples = rider.GetSamples(SydenorAttribute.Power);
            var speedSamples = rider.GetSamples(SydenorAttribute.Speed);

            if (index < riderCount - 1)
            {
                rider.SetRouteDistance(Rng.NextDouble(d2_0 - d1 / 2, d2_0 + d1 / 2));

                if (powerSamples != null)
                    powerSamples.BaseValue *= 1.5;
                if (speedSamples != null)
                    speedSamples.BaseValue *= 1.5;
                
            } else
            {
                rider.SetRouteDistance(d2_1);

                if (powerSamples != null)
                    powerSamples.BaseValue *= 0.5;
                if (speedSamples != null)
                    speedSamples.BaseValue *= 0.5;
            }
        }

        /// <summary>
        /// Gives false for a null list, an index out of range, or a blank or whitespace cell, so
        /// optional columns and short rows are handled alike.
        /// </summary>
        private static bool TryGetValue(List<string> list, int index, out string value)
        {
            if (list != null && index >= 0 && index < list.Count && !string.IsNullOrWhiteSpace(list[index]))
            {
                value = list[index];
                return true;
            }

            value = null;
            return false;
        }

        /// <summary>
        /// Maps each header to its column of values; a missing file gives null and an empty one an
        /// empty map. Each line after the header is split on the delimiter and trimmed, with no
        /// quoting, so a value containing the delimiter is split.
        /// </summary>
        private static Dictionary<string, List<string>> ParseCsvToDictionary(string filePath, char delimiter = ';')
        {
            if (!File.Exists(filePath))
            {
                return null;
            }

            var result =
                new Dictionary<string, List<string>>();

            var lines = File.ReadLines(filePath).ToList();
            if (lines.Count <= 0) return result;

            var headers = lines[0]
                .Split(delimiter)
                .Select(h => h.Trim())
                .ToArray();

            foreach (var header in headers)
            {
                result[header] = new List<string>();
            }

            for (var i = 1; i < lines.Count; i++)
            {
                var values = lines[i]
                    .Split(delimiter)
                    .Select(v => v.Trim())
                    .ToArray();

                // A blank or whitespace-only line splits to one empty value and is skipped; a line
                // of bare delimiters such as ";;" is not skipped and must still match the header.
                if (values.Length <= 1 && values.All(string.IsNullOrEmpty)) continue;

                if (values.Length != headers.Length)
                {
                    throw new InvalidDataException($"Row {i + 1} does not match header length.");
                }

                for (var j = 0; j < values.Length; j++)
                {
                    result[headers[j]].Add(values[j]);
                }
            }

            return result;
        }
    }
}
