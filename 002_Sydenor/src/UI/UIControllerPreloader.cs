/*
 * Shows a splash screen, starts the backend, logs in the last user and then fades the splash out
 * and destroys it. Start either runs Init straight away and destroys the preloader when it
 * finishes (editor skip), or starts the fade-in coroutine. Update polls shared flags: once faded
 * in it starts Init, and once Init has finished it starts the fade-out. Init runs the
 * bootstrapper, the update check, the login and the mandatory data load, in that order, and only
 * then adds UIController. A bootstrapper failure quits the app, while failures in the later steps
 * are logged and treated as "no update" or "no user".
 */
using System;
using System.Collections;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Auth;
using Sydenor.Backend.Auth.Analytics;
using Sydenor.Backend.Auth.Model;
using Sydenor.Backend.Updater;
using Sydenor.Backend.User.Model;
using Sydenor.Backend.Utils;
using PeldaRia.Maths;
using Sydenor.UI.Common.Consts;
using PeldaRia.Analytics;
using PeldaRia.Configurations;
using PeldaRia.UI.Controller;
using PeldaRia.Utils;
using PeldaRia.Utils.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ThreadingTask = System.Threading.Tasks.Task;

namespace Sydenor.UI
{
    public class UIControllerPreloader : MonoBehaviourWithLog
    {
        /// <summary>
        /// When true and running in the editor, both fades are skipped and the object is destroyed
        /// as soon as Init completes.
        /// </summary>
        [SerializeField] private bool skipInEditor;
        [SerializeField] private GameObject gameObjectToPlaceUIController;
        [SerializeField] private Image background;
        [SerializeField] private Image logo;
        [SerializeField] private TextMeshProUGUI text;
        /// <summary>
        /// Length in seconds of each alpha tween started by the fade coroutines.
        /// </summary>
        [SerializeField] private float fadeDuration;
        /// <summary>
        /// Seconds waited after starting each group of tweens; if it is shorter than fadeDuration,
        /// the next step begins while the previous fade is still running.
        /// </summary>
        [SerializeField] private float delay;
        /// <summary>
        /// Minimum real time in seconds between the end of the fade-in and the start of the logo
        /// and text fade-out.
        /// </summary>
        [SerializeField] private float minimumLogoDelay;
        /// <summary>
        /// Update does nothing while this is false; the fade-out clears it again, so Update stops
        /// acting for the rest of the preloader's life.
        /// </summary>
        private bool isFadedIn;
        private bool initialized;
        /// <summary>
        /// Set at the start of Init and never cleared, so Update starts Init at most once.
        /// </summary>
        private bool initializing;
        private bool fadeOutStarted;
        /// <summary>
        /// Real time at which the fade-in finished, read by FadeOutCoroutine to enforce
        /// minimumLogoDelay.
        /// </summary>
        private float fadeInTime;
        
        private void Awake()
        {
            logo.color = Colors.White0;
            // Only the alpha is zeroed; the text keeps its RGB so the fade-in restores the
            // original colour.
            var t = text.color;
            t.a = 0;
            text.color = t;
        }
        
        private void Start()
        {
            if (skipInEditor && SystemConfig.IsEditor)
            {
                // The continuation is scheduled on the captured synchronization context, so
                // DestroyPreloader runs on the main thread; ContinueWith runs it whether Init
                // completed or faulted.
                Init().ContinueWith(_ => DestroyPreloader(), TaskScheduler.FromCurrentSynchronizationContext());
            }
            else
            {
                StartCoroutine(FadeInCoroutine());
            }
        }

        private void Update()
        {
            if(!isFadedIn)
                return;
            if (!initializing)
                Init().AsyncCall();
            if(initialized && !fadeOutStarted)
                FadeOut();
        }

        private void FadeOut()
        {
            StartCoroutine(FadeOutCoroutine());
            // Without this flag Update would start a new fade-out coroutine every frame until
            // isFadedIn is cleared.
            fadeOutStarted = true;
        }

        private async ThreadingTask Init()
        {
            initializing = true;
            try
            {
                // A bootstrapper exception is fatal: it is logged, the app quits with code -1, and
                // the return keeps UIController from being added.
                AppBootstrapper.Init();
            }
            catch (Exception e)
            {
                log.Fatal(e, "Backend init failed: " + ExceptionUtils.StrictToString(e));
                ApplicationUtils.Quit(-1);
                return;
            }

            // The returned user is discarded; UIController is added even when the update check or
            // the login produced no user.
            await CheckAndLoginUser();
            gameObjectToPlaceUIController.AddComponent<UIController>();
            initialized = true;
        }

        private async System.Threading.Tasks.Task<IUserProfile> CheckAndLoginUser()
        {
            // When an update is required, login and data loading are skipped and null is returned.
            if (await TryIsAppUpdateRequired())
                return null;
            var user = await TryLoginLastLoggedUser();
            if (user != null)
            {
                // Mandatory data is loaded only for a logged-in user; a failure there is logged
                // and the user is still returned.
                await TryLoadMandatoryData();
            }
            return user;
        }

        private async System.Threading.Tasks.Task<IUserProfile> TryLoginLastLoggedUser()
        {
            // Fetched outside the try so the catch block can still report the failure.
            var analytics = IoC.Get<ILoginAnalyticsEventManager>();
            try
            {
                var user = await IoC.Get<ILoginManager>().LoginLastLoggedUser();
                if (user != null)
                    analytics.SendLoginSucceededAsync(AuthType.UserId, user).AsyncCall();
                return user;
            }
            catch (Exception e)
            {
                log.Error(e, "{Name} failed: {Message}", nameof(TryLoginLastLoggedUser), e.Message);
                analytics.SendLoginFailedAsync(AuthType.UserId, e.ToAnalyticReasonMessage()).AsyncCall();
                return null;
            }
        }

        private async ThreadingTask TryLoadMandatoryData()
        {
            try
            {
                await IoC.Get<UserContainer>().MandatoryDataInit(CancellationToken.None);
            }
            catch (Exception e)
            {
                log.Warn(e, "{MethodName} failed: {Message}", nameof(TryLoadMandatoryData), e.Message);
            }
        }

        private async System.Threading.Tasks.Task<bool> TryIsAppUpdateRequired()
        {
            try
            {
                var appVersionManager = IoC.Get<AppVersionManager>();
                // Checks run cheapest first: a flag already set returns true, fresh cached info
                // returns the stored flag, and only otherwise the async check runs. When
                // CheckForUpdateAsync returns false, or any step throws, the result is false, so a
                // failed check does not block startup.
                if (appVersionManager.IsRequiredUpdate)
                    return true;
                if (appVersionManager.IsUpdateInfoFreshForStartup())
                    return appVersionManager.IsRequiredUpdate;
                if (await appVersionManager.CheckForUpdateAsync(CancellationToken.None))
                    return appVersionManager.IsRequiredUpdate;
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
            yield return null; // Skip update to load all sprites
            yield return null; // Skip update to load all sprites
            yield return null; // Skip update to load all sprites

            // Logo and text fade together as two independent coroutines.
            StartCoroutine(TweenAlphaCoroutine(logo, 0, 1, fadeDuration));
            StartCoroutine(TweenAlphaCoroutine(text, 0, 1, fadeDuration));

            yield return new WaitForSeconds(delay);

            yield return null; // To make updates before preloader is faded in
            // realtimeSinceStartup ignores Time.timeScale, so the timing holds even while time is
            // scaled.
            fadeInTime = Time.realtimeSinceStartup;
            isFadedIn = true;
        }

        private IEnumerator FadeOutCoroutine()
        {
            isFadedIn = false;
            yield return null; // Skip update to save fade in values
            // Example: fade-in finished at 2.0 s and minimumLogoDelay is 1.5, so the logo and text
            // begin fading only after 3.5 s of real time.
            yield return new WaitUntil(() => Time.realtimeSinceStartup > fadeInTime + minimumLogoDelay);
            
            StartCoroutine(TweenAlphaCoroutine(text, 1, 0, fadeDuration));
            StartCoroutine(TweenAlphaCoroutine(logo, 1, 0, fadeDuration));

            yield return new WaitForSeconds(delay);

            // The background fades only after the logo and text have had delay seconds, so the
            // screen behind shows last.
            StartCoroutine(TweenAlphaCoroutine(background, 1, 0, fadeDuration));

            yield return new WaitForSeconds(delay);
            yield return null; // To make updates before preloader is destroyed

            DestroyPreloader();
        }

        private void DestroyPreloader()
        {
            var go = gameObject;
            // Deactivating hides the object at once, because Destroy only takes effect later in
            // the frame.
            go.SetActive(false);
            Destroy(go);
        }

        /// <summary>
        /// Interpolates alpha linearly over real time between the points (timeStart, from) and
        /// (timeStart + duration, to), clamped to 0..1. Example: from 0 to 1 over 0.5 s with 0.25 s
        /// elapsed gives alpha 0.5. Time is read after the loop check, so the last pass uses a time
        /// at or past the end, and the clamp then gives the end value when it is 0 or 1.
        /// </summary>
        private static IEnumerator TweenAlphaCoroutine<T>(T graphic, float from, float to, float duration)
            where T : Graphic
        {
            var timeStart = Time.realtimeSinceStartup;
            var timeCurrent = timeStart;
            while (timeCurrent < timeStart + duration)
            {
                timeCurrent = Time.realtimeSinceStartup;
                var col = graphic.color;
                col.a = VTMath.Clamp01(VTMath.Lerp(timeStart, from, timeStart + duration, to, timeCurrent));
                graphic.color = col;
                yield return new WaitForEndOfFrame();
            }
        }
    }
}
