/*
 * Provides a debug panel that shows the top screen's scaling reference resolution and lets a
 * developer switch it between preset sizes. The constructor binds the close and preset buttons,
 * registers SparseUpdate to refresh the info label every 250 ms and runs it once so the label is
 * filled straight away. Only screens that implement IScaling<DashboardScaling> are handled; for
 * any other screen the label is styled negative and the preset list is hidden. SetResolution
 * writes to the CanvasScaler of a uGUI screen or to the panel of a UI Toolkit screen, never below
 * the screen's minimum reference resolution.
 */
using System;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.UIToolkit;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UIElements;
using Button = UnityEngine.UIElements.Button;

namespace Sydenor.UI.Sys.Debug.DebugBar.Scaling
{
    public class DebugBarScaling : UitkTemplateScript
    {
        private const int UpdateIntervalMs = 250;

        /// <summary>
        /// The largest preset is the BigPC default resolution scaled by the XL user scaling factor
        /// on each axis, truncated to whole numbers by the int casts.
        /// </summary>
        private Vector2Int MaxResolution => new(
            (int)(ScalingConstants.DefaultResolutions[ScalingUtils.ScalingPlatformType.BigPC].x *
                  ScalingConstants.UserScaling[Backend.Common.ScreenSystem.ScalingModifier.XL]),
            (int)(ScalingConstants.DefaultResolutions[ScalingUtils.ScalingPlatformType.BigPC].y *
                  ScalingConstants.UserScaling[Backend.Common.ScreenSystem.ScalingModifier.XL]));

        private readonly Label infoLabel;
        private readonly VisualElement list;

        public DebugBarScaling(VisualElement root) : base(root)
        {
            // Close detaches the whole panel from its hierarchy.
            root.AssertQ<Button>("CloseButton")!.clicked += root.RemoveFromHierarchy;

            infoLabel = root.AssertQ<Label>("InfoLabel")!;
            list = root.AssertQ("List")!;

            root.AssertQ<Button>("Max")!.clicked += () => SetResolution(MaxResolution);
            root.AssertQ<Button>("L")!.clicked += () =>
                SetResolution(ScalingConstants.DefaultResolutions[ScalingUtils.ScalingPlatformType.BigPC]);
            root.AssertQ<Button>("Default")!.clicked += () =>
                SetResolution(ScalingConstants.DefaultResolutions[ScalingUtils.ScalingPlatformType.SmallPC]);
            root.AssertQ<Button>("S")!.clicked += () =>
                SetResolution(ScalingConstants.DefaultResolutions[ScalingUtils.ScalingPlatformType.Phone]);
            root.AssertQ<Button>("Min")!.clicked +=
                () => SetResolution(ScalingConstants.MinScalingReferenceResolution);

            RegisterUpdateFunc(SparseUpdate, TimeSpan.FromMilliseconds(UpdateIntervalMs));

            SparseUpdate();
        }

        private void SparseUpdate()
        {
            // NOTE: Scaling works for both types of screens
            var screen = Screens.TopScreen;
            var currentResolution = CurrentResolution(screen);

            // Each branch swaps the class lists so that exactly one of negative or default
            // applies.
            if (screen is not IScaling<DashboardScaling> scalable)
            {
                infoLabel.text = "Unsupported, screen must be IScaling<DashboardScaling>";
                infoLabel.AddToClassList("negative");
                infoLabel.RemoveFromClassList("default");

                list.SetDisplay(false);
            }
            else if (scalable.MinimumReferenceResolution != null)
            {
                infoLabel.text =
                    $"Supported, resolution is {currentResolution.x}x{currentResolution.y}, scaling limit is {scalable.MinimumReferenceResolution.Value.x}x{scalable.MinimumReferenceResolution.Value.y}";
                infoLabel.AddToClassList("default");
                infoLabel.RemoveFromClassList("negative");
                list.SetDisplay(true);
            }
            else
            {
                infoLabel.text =
                    $"Supported, resolution is {currentResolution.x}x{currentResolution.y}";
                infoLabel.AddToClassList("default");
                infoLabel.RemoveFromClassList("negative");
                list.SetDisplay(true);
            }
        }

        /// <summary>
        /// Reads the resolution from whichever UI system the screen uses; a screen of neither kind
        /// reports zero.
        /// </summary>
        private Vector2 CurrentResolution(IScreen screen)
        {
            if (screen is BaseScreen uGUIScreen)
            {
                return uGUIScreen.GetComponent<CanvasScaler>().referenceResolution;
            }

            if (screen is UitkScreen uitkScreen)
            {
                return uitkScreen.Panel!.referenceResolution;
            }

            return Vector2.zero;
        }

        private void SetResolution(Vector2Int resolution)
        {
            var screen = Screens.TopScreen;

            if (screen is not IScaling<DashboardScaling> scalable)
            {
                return;
            }

            // Example: requesting 800x600 on a screen whose minimum is 1024x576 sets 1024x600,
            // because each axis is clamped separately.
            var minResolution = resolution;

            if (scalable.MinimumReferenceResolution != null)
            {
                minResolution = new Vector2Int(
                    Mathf.Max(scalable.MinimumReferenceResolution.Value.x, resolution.x),
                    Mathf.Max(scalable.MinimumReferenceResolution.Value.y, resolution.y));
            }

            // A screen of neither kind is left untouched even when it implements the scaling
            // interface.
            if (screen is BaseScreen uGUIScreen)
            {
                uGUIScreen.GetComponent<CanvasScaler>().referenceResolution = minResolution;
            }
            else if (screen is UitkScreen uitkScreen)
            {
                uitkScreen.Panel!.referenceResolution = minResolution;
            }
        }
    }
}
