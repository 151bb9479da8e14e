/*
 * Draws a property icon followed by a row of round dots, with the first rank of them filled, to
 * show a rank out of a maximum. Sizes and spacing are public settings read at layout time. The
 * exception is the dot corner radius, which is fixed when Set creates the dots, so DotSize must be
 * set before Set. TrimSize lays the row out and resizes the view to fit it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Avatar;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.UserProfile.AvatarSetup;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.NewContent.Tiles
{
    public class PhysicalPropertyRankView : UIRect
    {
        #region Variables

        private const string WeightIconPath = "Images/Design3/Garage/Icons/icon-weight";
        private const string AeroIconPath = "Images/Design3/Garage/Icons/icon-aero";

        private static readonly Vector2 DefaultIconSize = new Vector2(20f, 20f);
        private static readonly Vector2 DefaultDotSize = new Vector2(10f, 10f);
        private const float DefaultIconSpacing = 16f;
        private const float DefaultDotSpacing = 6f;

        private static readonly Color DefaultInactiveDotColor = Colors.Design3.NonContextual.ElectricIndigo.Subtle;

        #endregion

        #region Properties

        public Vector2 IconSize { get; set; } = DefaultIconSize;
        public Vector2 DotSize { get; set; } = DefaultDotSize;
        public float IconSpacing { get; set; } = DefaultIconSpacing;
        public float DotSpacing { get; set; } = DefaultDotSpacing;
        public Color InactiveDotColor { get; set; } = DefaultInactiveDotColor;

        #endregion

        #region Components

        protected UIImage icon;

        protected readonly List<UIView> dots = new List<UIView>();

        #endregion

        protected override void Initialize()
        {
            base.Initialize();
            icon = Create<UIImage>(transform);
            icon.name = "icon";
        }

        public void Set(AvatarPhysicsData.Type type, int maxRank, int rank)
        {
            // A rank above the maximum is logged and capped, so at most maxRank dots are filled. A
            // rank of zero or below fills none.
            if (rank > maxRank)
            {
                log.Info($"Rank is higher than Max. rank: {rank}, maxRank: {maxRank}");
                rank = maxRank;
            }
            // Any type other than Weight gets the aerodynamics icon.
            icon.Sprite = Resources.Load<Sprite>(type == AvatarPhysicsData.Type.Weight ? WeightIconPath : AeroIconPath);

            // Old dots are destroyed before new ones are made, so each Set call replaces the row
            // instead of appending to it.
            ClearDots();
            for (int i = 1; i <= maxRank; i++)
            {
                CreateDot(i <= rank);
            }

            NeedsLayoutChildren = true;
        }

        private void ClearDots()
        {
            foreach (var dot in dots)
            {
                Destroy(dot.gameObject);
            }
            dots.Clear();
        }

        private void CreateDot(bool filled)
        {
            var dot = Create<UIView>(transform);
            dot.SetCornerRadius(DotSize.x / 2);
            dot.BackgroundColor = filled ? Colors.Design3.NonContextual.ElectricIndigo.Default : InactiveDotColor;
            dots.Add(dot);
        }

        public virtual void TrimSize()
        {
            LayoutChildren();
            Height = IconSize.y;
            // The width ends at the last dot's right edge. With a 32-unit icon, 26 icon spacing,
            // 16-unit dots and 10 dot spacing, ten dots span from 58 to 308. With no dots, the
            // width equals the icon height.
            Width = dots.Count > 0 ? dots.Last().Right : IconSize.y;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            icon.Size = IconSize;
            icon.Left = 0;
            icon.Top = 0;
            float left = icon.Right + IconSpacing;
            foreach (var dot in dots)
            {
                dot.Size = DotSize;
                dot.CenterY = icon.CenterY;
                dot.Left = left;
                left = dot.Right + DotSpacing;
            }
        }
    }
}
