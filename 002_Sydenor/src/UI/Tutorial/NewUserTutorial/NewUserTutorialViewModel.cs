/*
 * Holds the data a NewUserTutorialScreen steps through: an ordered list of steps, each choosing an
 * overlay style, a highlight target, text, image, pointer placement and analytics name.
 */
#nullable enable

using System;
using System.Collections.Generic;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.Tutorial.NewUserTutorial
{
    public class NewUserTutorialViewModel
    {
        /// <summary>
        /// Decides whether finishing the last step ends the tutorial or hands over to the next
        /// screen.
        /// </summary>
        public bool IsLast { get; set; } = false;
        public List<NewUserTutorialStepViewModel> Steps { get; set; } = null!;
    }

    public class NewUserTutorialStepViewModel
    {
        public OverlayStyle OverlayStyle { get; set; }
        public Func<(UIView, VisualElement)>? GetHighlightedView { get; set; }
        public readonly List<HideView> Hide = new();

        public string? Title { get; set; }
        public string? Description { get; set; }
        public string? BackgroundImagePath { get; set; }
        public PointerLocation PointerLocation { get; set; }
        public string? Name { get; set; }
    }
}
