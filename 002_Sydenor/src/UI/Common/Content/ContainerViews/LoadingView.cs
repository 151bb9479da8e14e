/*
 * Shows a spinner icon, 56 units square by default, centred in the view and turned clockwise every
 * frame at half a rotation per second.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Content.ContainerViews
{
    public class LoadingView : UIView
    {
        private const float RotationsPerSecond = 1f / 2f;
        private UIImage icon;

        public Sprite Sprite
        {
            get => icon.Sprite;
            set => icon.Sprite = value;
        }

        protected override void Initialize()
        {
            base.Initialize();

            icon = Create<UIImage>(transform);
            icon.Sprite = Resources.Load<Sprite>("Images/Design3/icon-spinner");
            icon.Size = 56 * Vector2.one;
            // A centre pivot makes the icon rotate about its middle and lets LayoutChildren place
            // it by its centre at Size / 2.
            icon.RectTransform.pivot = new Vector2(0.5f, 0.5f);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            icon.Position = Size / 2;
        }

        public void SetPreferredSize()
        {
            Size = new Vector2(56, 56);
            NeedsLayoutChildren = true;
        }

        public void SetIconSize(float size)
        {
            icon.Size = new Vector2(size, size);
            NeedsLayoutChildren = true;
        }

        protected override void Update()
        {
            base.Update();

            // Scaling by Time.deltaTime gives 0.5 * -360 = -180 degrees per second about z, one
            // full turn every 2 seconds regardless of frame rate.
            icon.transform.Rotate(new Vector3(0.0f, 0.0f, Time.deltaTime * RotationsPerSecond * -360f), Space.Self);
        }
    }
}
