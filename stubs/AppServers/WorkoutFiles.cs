// Part of the server stand-in (see Program.cs): the workout import of the backend-for-frontend. It reads the workout
// files the app offers to import (.mrc and .erg: "minutes value" points in percent of FTP or in watts; .zwo: Zwift's XML
// steps in fractions of FTP) into the BFF's interval list, and refuses anything else, as the BFF does, with 400.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace Sydenor.AppServers
{
    public static class WorkoutFiles
    {
        // The BFF's interval fields: kind 1 constant, 2 ramp, 3 free ride; value type 1 watts, 3 percent of FTP.
        private const int Constant = 1, Ramp = 2, FreeRide = 3, Watts = 1, FtpPercent = 3;

        /// <summary>
        /// The workout a file holds (name, description, intervals), or null when it holds none.
        /// </summary>
        public static (string name, string description, List<JsonObject> intervals)? Read(string fileName, string text)
        {
            try
            {
                var name = Path.GetFileNameWithoutExtension(fileName);
                return Path.GetExtension(fileName).ToLowerInvariant() switch
                {
                    ".mrc" or ".erg" => ReadCourse(name, text),
                    ".zwo" => ReadZwift(name, text),
                    _ => null
                };
            }
            catch (Exception e) when (e is FormatException or System.Xml.XmlException or OverflowException)
            {
                return null;
            }
        }

        private static (string, string, List<JsonObject>)? ReadCourse(string name, string text)
        {
            var lines = text.Split('\n').Select(l => l.Trim()).ToList();
            var header = lines.TakeWhile(l => !l.StartsWith("[END COURSE HEADER]", StringComparison.OrdinalIgnoreCase)).ToList();
            string Field(string key) => header.Where(l => l.StartsWith(key, StringComparison.OrdinalIgnoreCase))
                .Select(l => l.Substring(l.IndexOf('=') + 1).Trim()).FirstOrDefault();
            var columns = header.FirstOrDefault(l => l.StartsWith("MINUTES", StringComparison.OrdinalIgnoreCase))?.ToUpperInvariant() ?? "";
            var type = columns.Contains("PERCENT") ? FtpPercent : columns.Contains("WATTS") ? Watts : 0;
            var points = lines.SkipWhile(l => !l.StartsWith("[COURSE DATA]", StringComparison.OrdinalIgnoreCase)).Skip(1)
                .TakeWhile(l => !l.StartsWith("[END COURSE DATA]", StringComparison.OrdinalIgnoreCase)).Where(l => l.Length > 0)
                .Select(l => l.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray())
                .ToList();
            if (type == 0 || points.Count < 2) return null;
            var intervals = new List<JsonObject>();
            for (var i = 1; i < points.Count; i++)
            {
                var seconds = (points[i][0] - points[i - 1][0]) * 60;
                if (seconds > 0)
                    intervals.Add(Interval(seconds, points[i - 1][1] == points[i][1] ? Constant : Ramp, type, points[i - 1][1], points[i][1]));
            }
            return intervals.Count == 0 ? null : (Field("FILE NAME") ?? name, Field("DESCRIPTION") ?? "", intervals);
        }

        private static (string, string, List<JsonObject>)? ReadZwift(string name, string text)
        {
            var file = XElement.Parse(text);
            var steps = file.Element("workout")?.Elements().ToList();
            if (file.Name.LocalName != "workout_file" || steps == null) return null;
            double Number(XElement e, string attribute) => double.Parse((string)e.Attribute(attribute) ?? "0", CultureInfo.InvariantCulture);
            var intervals = new List<JsonObject>();
            foreach (var step in steps)
            {
                var seconds = Number(step, "Duration");
                switch (step.Name.LocalName)
                {
                    case "SteadyState":
                        intervals.Add(Interval(seconds, Constant, FtpPercent, Number(step, "Power") * 100, Number(step, "Power") * 100));
                        break;
                    case "Warmup" or "Cooldown" or "Ramp":
                        intervals.Add(Interval(seconds, Ramp, FtpPercent, Number(step, "PowerLow") * 100, Number(step, "PowerHigh") * 100));
                        break;
                    case "IntervalsT":
                        for (var r = 0; r < Number(step, "Repeat"); r++)
                        {
                            intervals.Add(Interval(Number(step, "OnDuration"), Constant, FtpPercent, Number(step, "OnPower") * 100, Number(step, "OnPower") * 100));
                            intervals.Add(Interval(Number(step, "OffDuration"), Constant, FtpPercent, Number(step, "OffPower") * 100, Number(step, "OffPower") * 100));
                        }
                        break;
                    case "FreeRide":
                        intervals.Add(Interval(seconds, FreeRide, FtpPercent, 0, 0));
                        break;
                }
            }
            return intervals.Count == 0 ? null : ((string)file.Element("name") ?? name, (string)file.Element("description") ?? "", intervals);
        }

        private static JsonObject Interval(double seconds, int kind, int type, double start, double end) => new JsonObject
        {
            ["duration"] = seconds, ["primaryIntervalType"] = kind, ["primaryPhaseType"] = 1, ["primaryType"] = type,
            ["primaryValue"] = (start + end) / 2, ["primaryStart"] = start, ["primaryEnd"] = end,
            ["secondaryType"] = 0, ["secondaryMin"] = 0, ["secondaryMax"] = 0, ["isTestSegment"] = false, ["freeRideSegmentSlopePercent"] = 0
        };
    }
}
