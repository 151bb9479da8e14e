/*
 * Switches the reference resolution of the topmost screen's canvas scaler between preset sizes,
 * and reports the outcome in a label for two seconds. Initialize builds a row of five buttons
 * followed by the label. Each button calls SetResolution with its preset, which checks the top
 * screen and sets the scaler's type and minimum. It then calls the scaler's non-public
 * SetReferenceResolution through reflection.
 */
using System.Collections;
using System.Reflection;
using PeldaRia.UI;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Scaling;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Styles;
using UnityEngine;

namespace Sydenor.UI.Sys.Debug.DebugBar.Scaling
{
    public class ScalingDebugUtility : UIRect
    {
        public static readonly Vector2 InitialPosition = new Vector2(174, 116);
        public static ScalingDebugUtility Instance { get; private set; }

        private SimpleButton maxRes;
        private SimpleButton largeRes;
        private SimpleButton defaultRes;
        private SimpleButton smallRes;
        private SimpleButton minRes;
        private UILabel label;

        protected override void Awake()
        {
            base.Awake();
            // Each Awake overwrites Instance, so it points at the most recently awakened utility.
            Instance = this;
        }

        protected override void Initialize()
        {
            base.Initialize();

            var buttonStyle = ButtonStyles.Tertiary.Medium.With(LabelStyles.Buttons.Medium.With(null, 16f), null, null, 32f, 6f);
            // Presets are read when a button is clicked. Max is the big-PC default times the XL
            // user scaling, L is the big-PC default, Default the small-PC one, S the phone one,
            // and Min the minimum scaling reference.
            maxRes = ButtonFactory.Design3.Create(transform, "maxRes", buttonStyle, "Max",
                onClick: () => SetResolution(ScalingConstants.DefaultResolutions[ScalingUtils.ScalingPlatformType.BigPC] * ScalingConstants.UserScaling[ScalingUtils.ScalingModifier.XL]));
            largeRes = ButtonFactory.Design3.Create(transform, "largeRes", buttonStyle, "L",
                onClick: () => SetResolution(ScalingConstants.DefaultResolutions[ScalingUtils.ScalingPlatformType.BigPC]));
            defaultRes = ButtonFactory.Design3.Create(transform, "defaultRes", buttonStyle, "Default",
                onClick: () => SetResolution(ScalingConstants.DefaultResolutions[ScalingUtils.ScalingPlatformType.SmallPC]));
            smallRes = ButtonFactory.Design3.Create(transform, "smallRes", buttonStyle, "S",
                onClick: () => SetResolution(ScalingConstants.DefaultResolutions[ScalingUtils.ScalingPlatformType.Phone]));
            minRes = ButtonFactory.Design3.Create(transform, "minRes", buttonStyle, "Min",
                onClick: () => SetResolution(ScalingConstants.MinScalingReferenceResolution));
            label = LabelFactory.Design3.Create(transform, "label", LabelStyles.Text16Bold.With(null, null, TMPro.FontStyles.UpperCase), Colors.Design3.Button.Tertiary.Border.Rest, "");
            label.OverflowMode = TMPro.TextOverflowModes.Overflow;
            label.EnableWordWrapping = false;

            // The buttons sit in one row 16 units apart. Each position depends on the previous
            // button's Right, so they must be placed in this order.
            maxRes.Position = new Vector2(0, 0);
            largeRes.Position = new Vector2(maxRes.Right + 16, 0);
            defaultRes.Position = new Vector2(largeRes.Right + 16, 0);
            smallRes.Position = new Vector2(defaultRes.Right + 16, 0);
            minRes.Position = new Vector2(smallRes.Right + 16, 0);
            
            label.Left = minRes.Right + 16;
            label.CenterY = minRes.CenterY;
        }

        private void SetResolution(Vector2 resolution)
        {
            // Stopping the pending clear restarts the two-second timer, so an earlier click cannot
            // blank the new message early. Both calls use the string form because Unity's
            // StopCoroutine(string) only stops coroutines that were started by name.
            StopCoroutine("ClearLabel");
            // Each screen has its own canvas scaler; the top screen's is used.
            var screen = UIController.Instance?.ScreensController?.Top;
            var scaler = screen != null ? screen.GetComponent<MyCanvasScaler>() : null;
            // The method is looked up by name with the instance and non-public flags. If it is not
            // found, method is null and the label reads Failed.
            var method = typeof(MyCanvasScaler).GetMethod("SetReferenceResolution", BindingFlags.Instance | BindingFlags.NonPublic );
            if (scaler == null || screen == null || method == null)
            {
                label.Text = "Failed";
                return;
            }

            if (!(screen is IHighResScreen))
            {
                label.Text = $"Screen must be {nameof(IHighResScreen)}";
                return;
            }

            // A screen with no minimum, or one that is not IScaling, gets Vector2.zero as its
            // minimum.
            var minimumResolution = screen is Common.ScreenSystem.IScaling { MinimumReferenceResolution: { } limited } ? (Vector2)limited : Vector2.zero;
            scaler.ScreenResolutionType = MyCanvasScaler.ScreenType.Design3;
            scaler.MinimumReferenceResolution = minimumResolution;
            method.Invoke(scaler, new object[] { resolution });
            // Both parts are cast to int, so a minimum of (1280.4, 720) is shown as 1280x720.
            label.Text = minimumResolution != Vector2.zero
                ? $"Applied. Screen defines minumum resolution {(int)minimumResolution.x}x{(int)minimumResolution.y}"
                : "Applied";
            StartCoroutine("ClearLabel");
        }

        private IEnumerator ClearLabel()
        {
            // This runs as a coroutine on this object, so Unity stops it if the object is disabled
            // or destroyed before the two seconds pass.
            yield return new WaitForSeconds(2);
            label.Text = "";
        }
    }
}
