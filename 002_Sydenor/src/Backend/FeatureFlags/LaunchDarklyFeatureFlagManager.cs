/*
 * Keeps typed feature flag values fetched from a backend client for a list of evaluation contexts:
 * device and environment from the constructor, plus a user context added by InitAsync. InitAsync
 * fetches every flag in one call, converts each JSON value to the flag's declared type and fills a
 * cache. The typed getters read only that cache and fall back to the caller's default until
 * initialization has finished. Update messages from the event aggregator start a debounced refresh
 * of one flag, which publishes a change message when the value differs. OnUserLogout removes the
 * user context and empties the cache.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using ArApp.Bff.Client.Model.Exceptions;
using ArApp.Bff.Model.Requests;
using Caliburn.Micro;
using JetBrains.Annotations;
using NLog;
using Sydenor.Backend.FeatureFlags.Messages;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User.Model;
using PeldaRia.Utils.Threading;
using PeldaRia.Configurations;
using PeldaRia.Logging;
using PeldaRia.UI.Util;
using UnityEngine;

namespace Sydenor.Backend.FeatureFlags
{
    // Implements both flag interfaces and handles update messages through an explicit IHandle
    // implementation; warning CS0618 (use of an obsolete member) is suppressed around the base
    // list.
    [UsedImplicitly]
#pragma warning disable CS0618
    public class LaunchDarklyFeatureFlagManager : EventAggregatorSubscriber, IFeatureFlagManager, IFeatureManager,
        IHandle<FeatureFlagUpdateReceivedMessage>
#pragma warning restore CS0618
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Debounce window: each update message restarts it, and a pending refresh for a different
        /// flag key is cancelled as well, so after a burst only the last key is refreshed.
        /// </summary>
        private readonly TimeSpan notificationUpdateDelay = TimeSpan.FromSeconds(1);
        /// <summary>
        /// Keys exist only for flags whose remote value parsed in InitAsync; values are boxed bool,
        /// int, float or string, or null for string flags.
        /// </summary>
        private readonly Dictionary<FeatureFlagBff, object> flagsCache = new();

        /// <summary>
        /// Set to true only at the end of a successful InitAsync; OnUserLogout leaves it true, so
        /// getters then return defaults because the cache is empty.
        /// </summary>
        private bool IsInitialized { get; set; }

        private readonly IBffFeatureFlagClient ffClient;
        /// <summary>
        /// Passed to every client call; starts with the device and environment contexts, and
        /// InitAsync appends the user context.
        /// </summary>
        private readonly List<FeatureFlagContext> contexts;

        /// <summary>
        /// Source for the pending debounce delay, or null when no refresh is waiting.
        /// </summary>
        private CancellationTokenSource? delayCancellationToken;


        public LaunchDarklyFeatureFlagManager(IBffFeatureFlagClient bffFeatureFlagClient,
            IBuildConfig buildConfig) : base()
        {
            ffClient = bffFeatureFlagClient;

            // Keyed by Unity's device unique identifier; a null GPU vendor is sent as "na".
            FeatureFlagContext deviceContext = new FeatureFlagContext {
                Kind = "device",
                Key = SystemInfo.deviceUniqueIdentifier,
                Attributes = new Dictionary<string, string> {
                    { "platform", GetPlatform() },
                    { "os", SystemInfo.operatingSystem },
                    { "cpu", SystemInfo.processorType },
                    { "gpuVendor", SystemInfo.graphicsDeviceVendor ?? "na" },
                    { "gpu", SystemInfo.graphicsDeviceName }
                }
            };

            FeatureFlagContext envContext = new FeatureFlagContext {
                Kind = "environment",
                Key = buildConfig.IsDebug ? "dev" : "prod",
                Attributes = new Dictionary<string, string> {
                    { "version", AppConfig.Version }
                }
            };

            contexts = new List<FeatureFlagContext> {
                deviceContext,
                envContext
            };
        }

        /// <summary>
        /// Any exception, including one from GetAll, is logged and swallowed, which leaves
        /// IsInitialized false so getters keep returning defaults. Each call appends another user
        /// context; only OnUserLogout removes them.
        /// </summary>
        public async Task InitAsync(IUserProfile userProfile)
        {
            Log.Info("[FF] Attempt to initialize feature flag manager.");

            try
            {
                // Height and weight use the invariant culture so the decimal separator is always
                // '.'; maxHeartRate is null when unset, and gender and unit system are sent as
                // lowercase enum names.
                FeatureFlagContext userContext = new FeatureFlagContext {
                    Kind = "user",
                    Key = userProfile.FirebaseUid,
                    Attributes = new Dictionary<string, string> {
                        { "email", userProfile.Email },
                        { "username", userProfile.Username },
                        { "countryCode", userProfile.CountryCode },
                        { "languageCode", userProfile.LanguageCode },
                        { "age", userProfile.Age.ToString() },
                        { "gender", userProfile.Gender.ToString().ToLower() },
                        { "height", userProfile.Height.ToString(CultureInfo.InvariantCulture) },
                        { "weight", userProfile.Weight.ToString(CultureInfo.InvariantCulture) },
                        { "ftp", userProfile.Ftp.ToString() },
                        { "maxHeartRate", userProfile.MaxHeartRate?.ToString() },
                        { "unitSystem", userProfile.UnitSystem.ToString().ToLower() }
                    }
                };

                contexts.Add(userContext);

                // Every FeatureFlag enum value is mapped to its backend descriptor; flags missing
                // from the remote result stay out of the cache and read as the default.
                List<FeatureFlagBff> allFlags = Enum.GetValues(typeof(FeatureFlag))
                    .Cast<FeatureFlag>()
                    .Select(f => f.ToFlag())
                    .ToList();

                Dictionary<string, object?> remoteValues = await ffClient.GetAll(contexts);

                foreach (FeatureFlagBff flag in allFlags)
                {
                    if (remoteValues.TryGetValue(flag.Flag, out object? value))
                    {
                        try
                        {
                            // Each value is expected to be a System.Text.Json JsonElement. A null
                            // value or a mismatched kind, such as a string element for a Bool
                            // flag, throws and is caught below, so one bad flag doesn't stop the
                            // others. Float values are narrowed from double so that Get<float>
                            // matches them: JSON 0.5 is stored as 0.5f.
                            object? parsedValue = flag.Type switch {
                                FeatureFlagType.Bool => ((System.Text.Json.JsonElement)value!).GetBoolean(),
                                FeatureFlagType.Int => ((System.Text.Json.JsonElement)value!).GetInt32(),
                                FeatureFlagType.Float => (float)((System.Text.Json.JsonElement)value!).GetDouble(),
                                FeatureFlagType.String => ((System.Text.Json.JsonElement)value!).GetString(),
                                _ => throw new ArgumentOutOfRangeException()
                            };

                            flagsCache[flag] = parsedValue;
                        }
                        catch (Exception e)
                        {
                            Log.Error(e, "[FF] Failed to parse feature flag [Flag: {FlagKey}, Type: {FlagType}, Value: {FlagValue}]]",
                                flag.Flag, flag.Type, value);
                        }
                    }
                }

                // IsInitialized is set before the init message is published, so a handler that
                // reads flags at once gets the loaded values.
                IsInitialized = true;
                messenger?.PublishOnBackgroundThread(new FeatureFlagManagerInitializedMessage());
            }
            catch (Exception e)
            {
                Log.Error(e, "[FF] Failed to initialize FF manager!");
            }
        }

        public bool GetBool(FeatureFlag flag, bool defaultValue = false) => Get(flag, defaultValue);

        /// <summary>
        /// Same as GetBool with a default of false.
        /// </summary>
        public bool HasFlag(FeatureFlag flag) => GetBool(flag);

        public int GetInt(FeatureFlag flag, int defaultValue = 0) => Get(flag, defaultValue);

        public float GetFloat(FeatureFlag flag, float defaultValue = 0) => Get(flag, defaultValue);

        public string? GetString(FeatureFlag flag, string? defaultValue = null) => Get(flag, defaultValue);

        /// <summary>
        /// The `is T` test returns the cached value only when its boxed type is exactly T. A
        /// missing key, a null value or another type gives the default. For example, an Int flag
        /// cached as 3 read through GetFloat returns 0 because a boxed int is not a float.
        /// </summary>
        private T? Get<T>(FeatureFlag flag, T? defaultValue = default)
        {
            FeatureFlagBff bffFlag = flag.ToFlag();

            if (!IsInitialized)
            {
                Log.Warn("[FF] Feature flag client is not initialized, returning default " +
                         "[Flag: {FlagKey}, Def: {DefaultValue}]",
                    bffFlag.Flag, defaultValue);
                return defaultValue;
            }

            flagsCache.TryGetValue(bffFlag, out object? value);
            if (value is T tValue)
            {
                return tValue;
            }

            return defaultValue;
        }

        /// <summary>
        /// Finds the descriptor by key among the cached flags, so a key that never parsed, or any
        /// key after logout, is ignored. The client is called with a type-specific default.
        /// </summary>
        private async Task TryRefreshFlag(string flag, CancellationToken ct)
        {
            if (!IsInitialized)
            {
                Log.Warn("[FF] Feature flag client is not initialized, cannot refresh " +
                         "[Flag: {FlagKey}]", flag);
                return;
            }

            FeatureFlagBff? bffFlag = flagsCache.Keys.FirstOrDefault(f => f.Flag == flag);

            if (bffFlag == null)
            {
                return;
            }

            flagsCache.TryGetValue(bffFlag, out object? cachedValue);

            object? newValue = bffFlag.Type switch {
                FeatureFlagType.Bool => await ffClient.Get(bffFlag, contexts, false, ct),
                FeatureFlagType.Int => await ffClient.Get(bffFlag, contexts, 0, ct),
                FeatureFlagType.Float => await ffClient.Get(bffFlag, contexts, 0f, ct),
                FeatureFlagType.String => await ffClient.Get<string?>(bffFlag, contexts, null, ct),
                _ => throw new ArgumentOutOfRangeException()
            };

            // Equals compares the boxed values by value, so a cached true and a fetched true
            // publish nothing.
            if (Equals(cachedValue, newValue))
            {
                return;
            }

            flagsCache[bffFlag] = newValue;
            // The change message carries the old and new values and is published on the UI thread
            // without being awaited.
            messenger?.PublishOnUIThreadAsync(new FeatureFlagChangedMessage(bffFlag.Flag, cachedValue, newValue));
        }

        public void OnUserLogout()
        {
            try
            {
                // Only user contexts are removed, so the device and environment contexts remain
                // for the next InitAsync.
                contexts.RemoveAll(c => c.Kind == "user");
                flagsCache.Clear();
            }
            catch (Exception e)
            {
                Log.Error(e, "[FF] Failed to remove user context!");
            }
        }

        private static string GetPlatform()
        {
            // Editor and player builds on the same OS map to the same name; any other platform is
            // "unknown".
            return Platform.RuntimePlatform switch {
                RuntimePlatform.OSXEditor => "osx",
                RuntimePlatform.OSXPlayer => "osx",
                RuntimePlatform.WindowsPlayer => "win",
                RuntimePlatform.WindowsEditor => "win",
                RuntimePlatform.IPhonePlayer => "ios",
                RuntimePlatform.Android => "android",
                RuntimePlatform.tvOS => "tvos",
                _ => "unknown"
            };
        }

        private void DisposeCancellationToken()
        {
            delayCancellationToken?.Dispose();
            delayCancellationToken = null;
        }

        /// <summary>
        /// Cancels and disposes the previous delay source before creating a new one, so only the
        /// latest message survives the one-second wait. A cancelled wait returns silently. BFF
        /// errors are logged as warnings with their code, and all other exceptions are logged as
        /// errors.
        /// </summary>
        private async Task HandleFlagUpdateWithDelay(string flag)
        {
            try
            {
                if (delayCancellationToken != null)
                {
                    delayCancellationToken.Cancel();
                    DisposeCancellationToken();
                }

                delayCancellationToken = new CancellationTokenSource();
                // The local copy lets the finally block tell whether a later call has replaced the
                // field; a newer call has already disposed this source when it cancelled it.
                CancellationTokenSource? delayCancellationTokenRef = delayCancellationToken;

                try
                {
                    await Task.Delay(notificationUpdateDelay, delayCancellationToken.Token);
                    await TryRefreshFlag(flag, delayCancellationToken.Token);
                }
                catch (Exception e)
                {
                    switch (e)
                    {
                        case OperationCanceledException:
                            return;
                        case BffApiErrorException { Error: not null } err:
                            Log.Warn("[FF] Error while trying to update FF value [Code: {Code}, Message: {Message}]",
                                err.Error.Code, err.Error.Message);
                            return;
                        case BffApiException exception:
                            Log.Warn(exception.GetBaseException(), "[FF] Error while trying to update FF value " +
                                                                   "[Code: {Code}]",
                                exception.StatusCode);
                            return;
                        default:
                            Log.Error(e, "[FF] Error while trying to update FF value [Message: {Message}]", e.Message);
                            break;
                    }
                }
                finally
                {
                    if (delayCancellationTokenRef == delayCancellationToken)
                    {
                        // Disposes only while this call's source is still current, so a newer
                        // pending delay keeps a live token.
                        DisposeCancellationToken();
                    }
                }
            }
            catch (Exception e)
            {
                // Catches anything thrown outside the inner handler, for example from Cancel or
                // Dispose.
                Log.Warn(e, "[FF] Unhandled error during update FF value [Message: {Message}]", e.Message);
            }
        }

        protected override void DoDisposeManaged()
        {
            base.DoDisposeManaged();

            // Disposes the pending delay source after the base class cleanup.
            DisposeCancellationToken();
        }

        void IHandle<FeatureFlagUpdateReceivedMessage>.Handle(FeatureFlagUpdateReceivedMessage message)
        {
            if (message == null ||
                string.IsNullOrEmpty(message.FlagKey))
            {
                return;
            }

            // Null messages and empty keys are dropped; the refresh task goes to AsyncCall instead
            // of being awaited, so the aggregator's handler returns at once.
            HandleFlagUpdateWithDelay(message.FlagKey).AsyncCall();
        }
    }
}
