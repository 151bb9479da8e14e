/*
 * Shows a dimmed route preview image behind a dark gradient shadow and a set of personal record
 * views. Set replaces the record list, building the first record in full size and every later one
 * in compact size, then rebuilds the shadow. LayoutChildren centers the first record and spreads
 * as many compact ones as fit along the bottom. IsReady combines the preview image with every
 * record badge.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.PersonalRecords.Model;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using PeldaRia.UI;
using PeldaRia.Utils.Drawing;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Training.Snapshots
{
    public class PersonalRecordsView : UICachedRawImageView
    {
        public bool IsReady => personalRecordViews.All(item => item.IsReady) && IsLoaded;
        
        private readonly List<PersonalRecordView> personalRecordViews = new List<PersonalRecordView>();
        
        private UIRawImage gradientShadow;

        protected override void Initialize()
        {
            base.Initialize();
            
            LoadRawImage = true;
            // A 0.7 grey tint dims the preview image to 70 percent brightness.
            Color = new Color(0.7f, 0.7f, 0.7f);
            
            gradientShadow = UIRect.Create<UIRawImage>(transform, "gradientShadow");
        }

        public void Set(IReadOnlyList<PersonalRecordItem> data, UnitSystem unitSystem)
        {
            personalRecordViews.Clear();
            // With an empty list IsReady depends only on the preview image, because All over no
            // items is true.
            for (var i = 0; i < data.Count; i++)
            {
                var item = data[i];
                var view = UIRect.Create<PersonalRecordView>(transform);
                view.Set(item, i != 0, unitSystem);
                personalRecordViews.Add(view);
            }
            
            CreateGradientShadow();
            NeedsLayoutChildren = true;
        }

        private void CreateGradientShadow()
        {
            gradientShadow.Width = Width;
            gradientShadow.Height = 200;
            
            var gradientColors = new[] {
                new Color(0, 0, 0, 0.8f),
                new Color(0, 0, 0, 0),
                new Color(0, 0, 0, 0),
            };
            // The middle stop is Height divided by the diagonal of the 200-high shadow rect, so it
            // depends on the view size at the moment Set is called.
            var gradientLocations = new[] { 0, Height / gradientShadow.Size.magnitude, 1 };

            gradientShadow.Texture = Graphics2DUtils.CreateRadialGradientTexture((int)gradientShadow.Height, gradientColors, gradientLocations, 0, 1);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            // The image is fitted to the view height with its aspect kept and then centered, so
            // its sides may extend past or fall short of the view width.
            RawImage.SetHeightPreserveAspect(Height);
            RawImage.Center = Size * 0.5f;

            gradientShadow.CenterY = Height * 0.5f;
            
            if (personalRecordViews == null || personalRecordViews.Count == 0)
            {
                return;
            }
            
            personalRecordViews[0].Center = Size * 0.5f;

            if (personalRecordViews.Count == 1)
            {
                return;
            }
            
            var views = personalRecordViews.Skip(1).ToList();
            // Despite its name this is the widest compact view, which keeps the fit count
            // conservative: a width of 600 with a widest item of 180 fits floor(3.33) = 3 views.
            var averageWidth = views.Max(item => item.Width);
            var visibleItems = views.GetRange(0, Mathf.Min((int)Mathf.Floor(Width / averageWidth), views.Count));
            
            // Views are separated by 10-unit gaps, and the row is centered horizontally.
            var totalWidth = visibleItems.Sum(item => item.Width) + (visibleItems.Count - 1) * 10;
            var left = (Width - totalWidth) * 0.5f;

            // Hiding every compact view first also clears ones shown by an earlier layout; only
            // those that fit are turned back on.
            views.ForEach(item => item.Active = false);
            
            foreach (var compactView in visibleItems)
            {
                compactView.Left = left;
                left = compactView.Right + 10;
                compactView.Bottom = Height - 17;
                compactView.Active = true;
            }
        }
    }
}
