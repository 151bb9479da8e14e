/*
 * Runs the startup splash. Start fades in the logo and text, then Update launches Init once
 * isFadedIn is set. Init runs backend init, a translation refresh, an update check, a last-user
 * login and mandatory data loading, then adds UIController. Once initialized is set, Update starts
 * a single fade-out that respects minimumLogoDelay and ends by destroying the preloader. In the
 * editor, skipInEditor bypasses all fades.
 */
using Caliburn.Micro;
using System;
using System.Collections;
using System.Threading;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Sydenor.Backend;
using Sydenor.Backend.Auth;
using Sydenor.Backend.Auth.Analytics;
using Sydenor.Backend.Auth.Model;
using Sydenor.Backend.User.Model;
using Sydenor.Backend.Updater;
using Sydenor.Backend.Utils;
using Sydenor.UI;
using PeldaRia.Analytics;
using PeldaRia.Configurations;
using PeldaRia.Maths;
using PeldaRia.UI.Controller;
using PeldaRia.Utils;
using PeldaRia.Utils.Threading;

namespace Sydenor
{
    public class UIControllerPreloader : MonoBehaviourWithLog
    {
#pragma warning disable IDE0044
#pragma warning disable CS0649
        /// <summary>
        /// When true and running in the editor, Start runs Init with no fades and destroys the
        /// preloader when it completes.
        /// </summary>
        [SerializeField] bool skipInEditor;

        [SerializeField] GameObject gameObjectToPlaceUIController;

        [SerializeField] Image background;
        [SerializeField] Image logo;
        [SerializeField] TextMeshProUGUI text;

        [SerializeField] float fadeDuration;

        /// <summary>
        /// Seconds waited after each fade step starts before the next step, independent of
        /// fadeDuration.
        /// </summary>
        [SerializeField] float delay;
        /// <summary>
        /// Minimum real seconds after fadeInTime before the fade-out begins, even if Init finished
        /// sooner.
        /// </summary>
        [SerializeField] float minimumLogoDelay;
#pragma warning restore CS0649
#pragma warning restore IDE0044

        /// <summary>
        /// Gates Update; true only from the end of the fade-in until the fade-out coroutine starts.
        /// </summary>
        private bool isFadedIn;

        private bool initialized;
        /// <summary>
        /// Set synchronously at the top of Init, before any await, so Update starts Init at most
        /// once.
        /// </summary>
        private bool initializing;

        private bool fadeOutStarted;

        private float fadeInTime;

        private void Awake()
        {
            logo.color = Sydenor.UI.Common.Consts.Colors.White0;

            // Only alpha is zeroed, so the text keeps its color and its fade-in starts from
            // invisible.
            var color = text.color;
            color.a = 0;
            text.color = color;
        }

        private void Start()
        {
            if (skipInEditor && SystemConfig.IsEditor)
            {
                // The continuation runs on the captured main-thread context, where Destroy must be
                // called, and runs whether Init completed or faulted.
                Init()
                    .ContinueWith(task => DestroyPreloader(), TaskScheduler.FromCurrentSynchronizationContext());
            }
            else
            {
                StartCoroutine(FadeInCoroutine());
            }
        }

        private void Update()
        {
            if (!isFadedIn)
            {
                return;
            }

            if (!initializing)
            {
                // Fire-and-forget; Update keeps polling initialized rather than awaiting.
                Init().AsyncCall();
            }

            if (initialized && !fadeOutStarted)
            {
                FadeOut();
            }
        }

        private void FadeOut()
        {
            StartCoroutine(FadeOutCoroutine());
            // The fade-out coroutine's first step clears isFadedIn, so later Update calls return
            // early.
            fadeOutStarted = true;
        }

        private async Task Init()
        {
            initializing = true;

            try
            {
                AppBootstrapper.Init();
            }
            catch (Exception e)
            {
                // On failure the app quits with code -1 and initialized never becomes true, so no
                // fade-out is started.
                log.Fatal(e, "Backend init failed: " + e.StrictToString());
                ApplicationUtils.Quit(-1);
                return;
            }

            // The UI controller is added only after the login attempt finishes, whether it
            // succeeded, failed or was skipped.
            // The first screen is built with the texts: they are loaded while the splash shows.
            await IoC.Get<Sydenor.Backend.Translation.I18nUpdateManager>().RefreshAsync();
            // The returned profile is discarded; UIController is added regardless of the login
            // outcome.
            await CheckAndLoginUser();
            gameObjectToPlaceUIController.AddComponent<UIController>();

            initialized = true;
        }

        /// <summary>
        /// Returns null without attempting login when an update is required; mandatory data is
        /// loaded only after a successful login.
        /// </summary>
        private async Task<IUserProfile> CheckAndLoginUser()
        {
            var isAppUpdateRequired = await TryIsAppUpdateRequired();
            if (isAppUpdateRequired)
            {
                return null;
            }

            var userProfile = await TryLoginLastLoggedUser();
            if (userProfile != null)
            {
                await TryLoadMandatoryData();
            }

            return userProfile;
        }

        private async Task<IUserProfile> TryLoginLastLoggedUser()
        {
            var loginAnalyticsEventManager = IoC.Get<ILoginAnalyticsEventManager>();

            try
            {
                var loginManager = IoC.Get<ILoginManager>();
                var userProfile = await loginManager.LoginLastLoggedUser();
                log.Info("Login of the last logged user: {Result}", userProfile == null ? "none" : "logged in");
                if (userProfile != null)
                {
                    // Analytics are sent without awaiting, so they do not delay startup.
                    loginAnalyticsEventManager.SendLoginSucceededAsync(AuthType.UserId, userProfile).AsyncCall();
                }

                return userProfile;
            }
            catch (Exception e)
            {
                log.Error(e, "{Name} failed: {Message}", nameof(TryLoginLastLoggedUser), e.Message);
                loginAnalyticsEventManager.SendLoginFailedAsync(AuthType.UserId, e.ToAnalyticReasonMessage()).AsyncCall();
                // Exceptions become a null profile, so startup continues as if no user was stored.
                return null;
            }
        }

        private async Task TryLoadMandatoryData()
        {
            try
            {
                var userContainer = IoC.Get<UserContainer>();
                await userContainer.MandatoryDataInit(CancellationToken.None);
            }
            catch (Exception e)
            {
                // Failure is only logged; the login result stands and startup proceeds.
                log.Warn(e, "{MethodName} failed: {Message}", nameof(TryLoadMandatoryData), e.Message);
            }
        }

        /// <summary>
        /// The cached flag wins first, and fresh cached info is trusted without a network check.
        /// Otherwise the online check decides, and any exception or a negative check yields false
        /// so startup is not blocked.
        /// </summary>
        private async Task<bool> TryIsAppUpdateRequired()
        {
            try
            {
                var appVersionManager = IoC.Get<AppVersionManager>();
                if (appVersionManager.IsRequiredUpdate)
                {
                    return true;
                }

                if (appVersionManager.IsUpdateInfoFreshForStartup())
                {
                    return appVersionManager.IsRequiredUpdate;
                }

                var isDefinedRequired = await appVersionManager.CheckForUpdateAsync(CancellationToken.None);
                if (isDefinedRequired)
                {
                    return appVersionManager.IsRequiredUpdate;
                }
            }
            catch (Exception e)
            {
                log.Warn(e, "{MethodName} failed: {Message}", nameof(TryIsAppUpdateRequired), e.Message);
            }

            return false;
        }

        private IEnumerator FadeInCoroutine()
        {
            isFadedIn = false;

            // The tweens begin only on the fourth frame after this coroutine starts.
            yield return null;
            yield return null;
            yield return null;

            StartCoroutine(TweenAlphaCoroutine(logo, 0, 1, fadeDuration));
            StartCoroutine(TweenAlphaCoroutine(text, 0, 1, fadeDuration));

            // The tweens are not awaited: with delay 0.5 and fadeDuration 1, Init can begin while
            // the logo is still fading in.
            yield return new WaitForSeconds(delay);
            yield return null;

            // Real time is unaffected by Time.timeScale, matching the tween and the minimum-delay
            // wait.
            fadeInTime = Time.realtimeSinceStartup;
            isFadedIn = true;
        }

        private IEnumerator FadeOutCoroutine()
        {
            isFadedIn = false;

            yield return null;
            // For example, with fadeInTime 2.0 and minimumLogoDelay 1.5, the fade-out waits until
            // real time exceeds 3.5.
            yield return new WaitUntil(() => Time.realtimeSinceStartup > fadeInTime + minimumLogoDelay);

            StartCoroutine(TweenAlphaCoroutine(text, 1, 0, fadeDuration));
            StartCoroutine(TweenAlphaCoroutine(logo, 1, 0, fadeDuration));
            yield return new WaitForSeconds(delay);

            // The background fades only after text and logo have had delay seconds, leaving it
            // visible underneath them.
            StartCoroutine(TweenAlphaCoroutine(background, 1, 0, fadeDuration));
            yield return new WaitForSeconds(delay);

            yield return null;
            DestroyPreloader();
        }

        private void DestroyPreloader()
        {
            var currentGameObject = gameObject;
            // Deactivating hides the splash immediately, because Destroy takes effect later in the
            // frame.
            currentGameObject.SetActive(false);
            Destroy(currentGameObject);
        }

        /// <summary>
        /// Each frame, alpha is derived from real time between timeStart and timeStart plus
        /// duration and clamped to 0..1. With a duration of 0 or less, the loop never runs and
        /// alpha is left unchanged.
        /// </summary>
        private static IEnumerator TweenAlphaCoroutine<T>(T graphic, float from, float to, float duration) where T : Graphic
        {
            var timeStart = Time.realtimeSinceStartup;
            var timeCurrent = timeStart;

            while (timeCurrent < timeStart + duration)
            {
                timeCurrent = Time.realtimeSinceStartup;

                var color = graphic.color;
                color.a = VTMath.Clamp01(VTMath.Lerp(timeStart, from, timeStart + duration, to, timeCurrent));

                graphic.color = color;

                yield return new WaitForEndOfFrame();
            }
        }
    }
}
