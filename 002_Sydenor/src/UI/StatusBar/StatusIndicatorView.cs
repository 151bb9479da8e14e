/*
 * Draws a 64×64 device status indicator: an icon centred in the rect and a small 8×4 bar along its
 * bottom edge. DeviceStatus sets the icon and bar colours, whether the bar is shown, and whether
 * it blinks. Blinking is a chain of alpha fades, each of which calls DoBlinking again when it
 * completes. The chain stops when Blinking turns false, and the bar is then left fully opaque.
 * Initialize creates the children and applies the starting Disconnected state.
 */
using PeldaRia.UI;
using Sydenor.UI.Common.Consts;
using System;
using UnityEngine;

namespace Sydenor.UI.StatusBar {
/// <summary>
/// A indicator view with icons that indicates the status of a connecting device
/// </summary>
public class StatusIndicatorView : UIRect {

    /// <summary>
    /// Duration of one fade step of the blinking animation
    /// while a device is connecting
    /// </summary>
    private const float BLinkingHalfInterval = 0.6f;

    private UIView indicator;
    private UIImage icon;
    /// <summary>
    /// Blinking only reacts to real changes, so a second call with true does not start a second
    /// fade chain.
    /// </summary>
    private bool blinkingEnabled;

    private bool Blinking {
        get => blinkingEnabled;
        set {
            if (blinkingEnabled == value) {
                return;
            }

            blinkingEnabled = value;
            DoBlinking();
        }
    }

    private readonly Vector2 defaultSize = new Vector2(64, 64);
    private readonly Vector2 iconSize = new Vector2(32, 32);

    private IndicatorViewStatus deviceStatus = IndicatorViewStatus.Disconnected;

    protected override void Initialize() {
        base.Initialize();
        Size = defaultSize;
        indicator = CreateIndicator();
        icon = UIRect.Create<UIImage>(transform);
        icon.name = "icon";
        icon.PreserveAspect = true;
        icon.Size = iconSize;
        // Called directly because the DeviceStatus setter skips an unchanged value, and the
        // initial Disconnected colours would otherwise never be applied.
        OnStatusChanged();
    }

    protected override void LayoutChildren() {
        base.LayoutChildren();
        icon.Center = Size * 0.5f;

        // The bar's bottom edge sits on the view's bottom edge, centred horizontally.
        indicator.Bottom = Height;
        indicator.CenterX = Width / 2;
    }

    /// <summary>
    /// A null size keeps the icon at its current size. For example, Set(path, 24) makes it 24×24.
    /// </summary>
    public void Set(string imgPath, int? size = null) {
        icon.Sprite = Resources.Load<Sprite>(imgPath);
        if (size != null)
            icon.Size= new Vector2(size.Value, size.Value);
        NeedsLayoutChildren = true;
    }

    /// <summary>
    /// Gets and sets the deviceStatus of the device that this indicator is associated with.
    /// This will call the OnStatusChanged method if the new value is different from the existing one.
    /// </summary>
    public IndicatorViewStatus DeviceStatus {
        get => deviceStatus;
        set {
            if (deviceStatus == value) {
                return;
            }

            deviceStatus = value;
            OnStatusChanged();
        }
    }

    private void OnStatusChanged() {
        switch (deviceStatus) {
            case IndicatorViewStatus.Connecting:
                icon.Color = Colors.Design3.Icon.Inactive;
                indicator.BackgroundColor = Colors.Design3.Icon.Inactive;
                // Connecting keeps the inactive colours but shows the bar and sets it blinking.
                // Connected and Disconnected both stop the blinking.
                Blinking = true;
                indicator.Active = true;
                break;
            case IndicatorViewStatus.Connected:
                icon.Color = Colors.Design3.Icon.Active;
                indicator.BackgroundColor = Colors.Design3.NonContextual.Eucalyptus.Default;
                indicator.Active = true;
                Blinking = false;
                break;
            case IndicatorViewStatus.Disconnected:
                icon.Color = Colors.Design3.Icon.Inactive;
                indicator.BackgroundColor = Colors.Design3.Icon.Inactive;
                indicator.Active = false;
                Blinking = false;
                break;
            default:
                // Any status outside the three handled values throws.
                throw new ArgumentOutOfRangeException();
        }
    }

    private UIView CreateIndicator() {
        var view = UIRect.Create<UIView>(transform, "indicator");
        view.BackgroundColor = Colors.Design3.NonContextual.Eucalyptus.Default;
        view.BorderWidth = 0;
        view.Size = new Vector2(8, 4);
        view.SetCornerRadius(float.MaxValue);
        return view;
    }

    private void DoBlinking() {
        if (Blinking) {
            // Above 0.01 alpha the bar fades to 0, otherwise it fades back to 1. Each fade takes
            // 0.6 s, so one full blink takes 1.2 s, and the completion callback continues the
            // chain.
            indicator.SetAlphaAnimated(indicator.Alpha > 0.01f ? 0 : 1, BLinkingHalfInterval, DoBlinking);
            return;
        }

        // Reached once Blinking is false, including from a fade that was already running, so the
        // bar always ends up visible.
        indicator.Alpha = 1;
    }
}
}
