/*
 * Base round button for palette cells and for a picker's current-value item. It draws a white
 * circle with a centred Foreground circle inset by the border width, so a white ring shows around
 * whatever subclasses put in Foreground. Subclasses fill Foreground in SetItem and report clicks
 * through ItemClickedAction.
 */
using System;
using PeldaRia.UI;
using Sydenor.UI.Common.Consts;
using UnityEngine;

namespace Sydenor.UI.Common.Picker
{
    public abstract class UIPickerItem<T> : UIButton
    {
        const int size = 50;
        const int borderWidth = 3;

        public Action<T> ItemClickedAction { get; set; }
        public UIView Foreground { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();

            Foreground = Create<UIView>(transform);
            SetSizes(size, borderWidth);

            BackgroundColor = Colors.White;
            this.AddComponent<MouseOverPointer>();
        }

        /// <summary>
        /// With diameter 50 and border 3, the button is 50 by 50 with radius 25, and Foreground is
        /// 44 by 44 with radius 22. Each corner radius is half of its own side.
        /// </summary>
        void SetSizes(int diameter, int borderWidth)
        {
            Size = new Vector2(diameter, diameter);
            Foreground.Size = new Vector2(diameter - 2 * borderWidth, diameter - 2 * borderWidth);
            SetCornerRadius(diameter / 2);
            Foreground.SetCornerRadius((diameter - 2 * borderWidth) / 2);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            Foreground.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0f, 0f, 0f, 0f);
        }

        public abstract void SetItem(T item);
    }
}
