/*
 * Runs a performance test when a training session's route id is one of the keyed test routes.
 * Initialize builds four metric collectors that share one logging metadata manager and sender, and
 * tags them with a test id and the route. For every route, it also sets the simulator to constant
 * power. Update then forwards each new continuous FPS sample from the frame rate monitoring to
 * those collectors. On destruction the overall figures are logged, and on desktop both overall and
 * continuous figures are exported as CSV. The custom tags are then removed.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Caliburn.Micro;
using PeldaRia.Configurations;
using PeldaRia.Logging;
using PeldaRia.UI.Util;
using PeldaRia.Utils;
using PeldaRia.Utils.Units;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Logging.Metrics.Common;
using Sydenor.Backend.Logging.Metrics.PerformanceTest;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Utils.IO;
using UnityEngine;

namespace Sydenor.UI.Training.Monitoring
{
    public class PerformanceTestController : MonoBehaviour
    {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();
        private DeviceSetManager? deviceSetManager;

        /// <summary>
        /// Maps each performance test route id to the length in seconds of its time frame, here
        /// 1200 and 18000. It is used both to recognise test routes and to derive the test id.
        /// </summary>
        private static readonly IDictionary<int, double> TestRoutesTimeFrames = new Dictionary<int, double>
        {
            { 95204, TimeSpan.FromMinutes(20).TotalSeconds },
            { 37098, TimeSpan.FromHours(5).TotalSeconds }
        };

        private AvgFpsPerformanceTestMetricCollector? avgFpsCollector;
        private LagsPerformanceTestMetricCollector? lagsCollector;
        private MaxGpuMemoryPerformanceTestMetricCollector? gpuMemoryCollector;
        private MaxTotalMemoryPerformanceTestMetricCollector? totalMemoryCollector;
        private ILoggingMetadataManager? loggingMetadataManager;
        private ITrainingFrameRateMonitoring? frameRateMonitoring;

        private string? performanceTestId;
        private int performanceTestRouteId;
        private VideoPlayerLogMetadata? videoPlayerMetadata;

        /// <summary>
        /// Number of continuous samples already handed to the collectors, so Update only forwards
        /// entries added since its previous run.
        /// </summary>
        private int metricsCollected;
        /// <summary>
        /// Set once in Initialize and shared by the log entry, both CSV file names and the test id.
        /// </summary>
        private DateTime performanceTestStartTime;

        private static bool IsPerformanceTestRoute(int id) => TestRoutesTimeFrames.Keys.Any(t => t == id);

        private void Awake()
        {
            deviceSetManager = IoC.Get<DeviceSetManager>();
        }

        /// <summary>
        /// Throws before touching any state when the monitoring is null. Collectors, metadata
        /// manager and test id exist only for test routes; for other routes they stay null and
        /// later uses are skipped by null-conditional calls.
        /// </summary>
        public void Initialize(int routeId, IBuildConfig? buildConfig, ITrainingFrameRateMonitoring? trainingFrameRateMonitoring)
        {
            frameRateMonitoring = trainingFrameRateMonitoring ?? throw new ArgumentNullException(nameof(trainingFrameRateMonitoring));

            performanceTestRouteId = routeId;
            performanceTestStartTime = DateTimeUtils.Now;

            if (IsPerformanceTestRoute(routeId))
            {
                loggingMetadataManager = new LoggingMetadataManager(buildConfig);
                var sender = new LogMetricSender();
                avgFpsCollector = new AvgFpsPerformanceTestMetricCollector(loggingMetadataManager, sender);
                lagsCollector = new LagsPerformanceTestMetricCollector(loggingMetadataManager, sender);
                gpuMemoryCollector = new MaxGpuMemoryPerformanceTestMetricCollector(loggingMetadataManager, sender);
                totalMemoryCollector = new MaxTotalMemoryPerformanceTestMetricCollector(loggingMetadataManager, sender);

                performanceTestId = GeneratePerformanceTestId(TestRoutesTimeFrames[performanceTestRouteId]);

                loggingMetadataManager.SetCustomTags(new Dictionary<string, string>
                {
                    { "performance_test_id", performanceTestId },
                    { "route", performanceTestRouteId.ToString() },
                });
            }
            PrepareTestEnvironment();
        }

        public void Update()
        {
            if (IsPerformanceTestRoute(performanceTestRouteId))
            {
                // ContinuousMetrics is null when the monitoring built no FpsMeasurer, in which case
                // there is nothing to collect.
                var fpsMetrics = frameRateMonitoring!.ContinuousMetrics;
                if (fpsMetrics is null) return;

                // Relies on the list only growing. With 12 samples and 10 already collected,
                // entries 10 and 11 are appended and the counter becomes 12; an unchanged or
                // shorter list does nothing.
                if (fpsMetrics.Count <= metricsCollected) return;

                fpsMetrics.Skip(metricsCollected)
                    .ForEach(CollectContinuousMetric);
                metricsCollected = fpsMetrics.Count;
            }
        }

        /// <summary>
        /// The metadata is kept for the overall log entry on any route, but tags are set only when
        /// a metadata manager exists. Hardware acceleration is tagged as lowercase "true" or
        /// "false".
        /// </summary>
        public void SetPerformanceTestVideoPlayerMetadata(VideoPlayerLogMetadata metadata)
        {
            videoPlayerMetadata = metadata;

            loggingMetadataManager?.SetCustomTags(new Dictionary<string, string>
            {
                { "video_player", metadata.Name },
                { "video_player_hw_acc", metadata.HardwareAccelerated.ToString().ToLower() },
                { "video_player_quality", metadata.VideoQuality.ToString() },
            });
        }

        /// <summary>
        /// Runs for every route, not only test routes, fixing the simulator at a constant power of
        /// 200.
        /// </summary>
        private void PrepareTestEnvironment()
        {
            deviceSetManager.SimulatorPower = 200;
            deviceSetManager.SimulatorConstantPower = true;
        }

        private void OnDestroy()
        {
            FinishTest();
        }

        private void FinishTest()
        {
            LogOverallPerformanceData();

            if (Platform.IsDesktop) TryExportPerformanceTestMetrics();

            // Removes every tag this class may have set, including the video player tags; on
            // non-test routes the manager is null and this is skipped.
            loggingMetadataManager?.TryRemoveCustomTags(new[] {
                "performance_test_id",
                "route",
                "video_player",
                "video_player_hw_acc",
                "video_player_quality"
            });
        }

        private void LogOverallPerformanceData()
        {
            var overallMetrics = frameRateMonitoring!.OverallMetrics;

            // An average FPS of exactly zero, which OverallMetrics reports when the monitoring has
            // no FPS measurer, leaves nothing to log.
            if (overallMetrics.Fps == 0.0)
                return;

            Log.Info("Performance Test - OverallMeasurements: {@Measurements}", new
            {
                TestTime = performanceTestStartTime,
                RouteId = performanceTestRouteId.ToString(),
                VideoPlayerMetadata = videoPlayerMetadata,
                PerformanceTestId = performanceTestId ?? "-",
                Measurements = new
                {
                    Fps = Format(overallMetrics.Fps, 1),
                    MainThreadFps = Format(overallMetrics.MainThreadFps, 1),
                    RenderThreadFps = Format(overallMetrics.RenderThreadFps, 1),
                    GpuFps = Format(overallMetrics.GpuFps, 1),
                    Lags = Format(overallMetrics.Lags),
                    GpuMemory = FormatMemory(overallMetrics.GpuMemory),
                    TotalMemory = FormatMemory(overallMetrics.TotalMemory),
                }
            });
        }

        private void CollectContinuousMetric(FpsMeasurer.FpsInfo info)
        {
            avgFpsCollector?.Append(info.Fps);
            lagsCollector?.Append(info.Lags);
            gpuMemoryCollector?.Append(info.GpuMemory);
            totalMemoryCollector?.Append(info.TotalMemory);
        }

        /// <summary>
        /// The overall file is written first, so an exception while building it skips the
        /// continuous file. WriteCsv already catches write failures, so this returns true even when
        /// a file was not written, and false only when building the lines throws.
        /// </summary>
        private bool TryExportPerformanceTestMetrics()
        {
            try
            {
                ExportOverallPerformanceTestMetrics();
                ExportContinuousPerformanceTestMetrics();

                return true;
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "ExportPerformanceTestMetrics failed: {Message}", ex.StrictToString());
            }

            return false;
        }

        private void ExportContinuousPerformanceTestMetrics()
        {
            var continuousMetrics = frameRateMonitoring!.ContinuousMetrics;
            // Without an FPS measurer there are no samples, so no continuous file is written,
            // while the overall file still is.
            if (continuousMetrics is null) return;

            var filePath = GetTestResultsFileName("continuous");

            var columns = new[]
            {
                "Timestamp",
                "Fps",
                "MainThreadFps",
                "RenderThreadFps",
                "GpuFps",
                "Lags",
                "GpuMemory",
                "TotalMemory"
            };

            var lines = new List<string>
            {
                string.Join(",", columns)
            };

            foreach (var fpsInfo in continuousMetrics)
            {
                var metrics = new[]
                {
                    Format(fpsInfo.Timestamp, 3),
                    Format(fpsInfo.Fps, 1),
                    Format(fpsInfo.MainThreadFps, 1),
                    Format(fpsInfo.RenderThreadFps, 1),
                    Format(fpsInfo.GpuFps, 1),
                    Format(fpsInfo.Lags),
                    FormatMemory(fpsInfo.GpuMemory),
                    FormatMemory(fpsInfo.TotalMemory)
                };

                var line = string.Join(",", metrics);
                lines.Add(line);
            }

            WriteCsv(filePath, lines);
        }

        private void ExportOverallPerformanceTestMetrics()
        {
            var overallMetrics = frameRateMonitoring!.OverallMetrics;

            var filePath = GetTestResultsFileName("overall");

            var columns = new[] { "AvgFps", "AvgMainThreadFps", "AvgRenderThreadFps", "AvgGpuFps", "Lags", "MaxGpuMemory", "MaxTotalMemory" };

            var values = new[]
            {
                Format(overallMetrics.Fps, 1),
                Format(overallMetrics.MainThreadFps, 1),
                Format(overallMetrics.RenderThreadFps, 1),
                Format(overallMetrics.GpuFps, 1),
                Format(overallMetrics.Lags),
                FormatMemory(overallMetrics.GpuMemory),
                FormatMemory(overallMetrics.TotalMemory)
            };

            var lines = new List<string>
            {
                string.Join(",", columns),
                string.Join(",", values)
            };

            WriteCsv(filePath, lines);
        }

        /// <summary>
        /// Creates missing directories, then overwrites any existing file; failures are logged and
        /// never rethrown.
        /// </summary>
        private static void WriteCsv(string filePath, IEnumerable<string> lines)
        {
            try
            {
                FilesystemUtils.EnsureDirsForFile(filePath);
                File.WriteAllLines(filePath, lines);
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "WriteCsv failed: path: {FilePath}, error: {Message}", filePath, ex.StrictToString());
            }
        }

        private static string Format(int value) => value.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Invariant culture keeps the decimal separator a dot, so values add no extra commas to
        /// CSV rows; for example Format(12.345, 1) gives "12.3".
        /// </summary>
        private static string Format(double value, int decimalPlaces = 1)
        {
            var format = $"F{decimalPlaces}";
            return value.ToString(format, CultureInfo.InvariantCulture);
        }

        public static string FormatMemory(long bytes) =>
            UnitConverter
                .ConvertInformation(bytes, Unit.Byte, Unit.Megabyte)
                .ToString("F2", CultureInfo.InvariantCulture);

        /// <summary>
        /// Produces performance_tests/{yyMMdd_HHmmss}_{routeId}_{suffix}.csv under the persistent
        /// data path, so the two files of one run differ only in the suffix.
        /// </summary>
        private string GetTestResultsFileName(string suffix)
        {
            return Path.Combine(
                Path.Combine(Application.persistentDataPath, "performance_tests"),
                $"{performanceTestStartTime:yyMMdd_HHmmss}_{performanceTestRouteId}_{suffix}.csv"
            );
        }

        /// <summary>
        /// Yields 1 to 10: the tenth of the time frame in which the test started. The first term is
        /// a multiple of 10 and vanishes under % 10. For a 1200 s frame and a Unix timestamp of
        /// 3720, it computes 3 * 10 + 120 / 120 = 31, then 31 % 10 + 1 = 2. Starts in the same 120
        /// s slice of any frame share an id.
        /// </summary>
        private string? GeneratePerformanceTestId(double frameLength)
        {
            var timestamp = ((DateTimeOffset)performanceTestStartTime).ToUnixTimeSeconds();
            var skewedTimestamp = (int)(timestamp / (int)frameLength * 10 + (timestamp % frameLength / (frameLength / 10))) % 10 + 1;

            return skewedTimestamp.ToString();
        }
    }
}
