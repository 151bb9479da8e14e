using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.AR.RiderTitle
{
    public class RiderLeaderView : UIRect
    {
        private UIRawImage image;

        protected override void Initialize()
        {
            base.Initialize();
            Size = new Vector2(128, 451);
            Active = false;
        }

        /// <summary>
        /// Creates a new image on every call, so calling it again adds another child image.
        /// </summary>
        public void Show()
        {
            Active = true;

            image = Create<UIRawImage>(transform, "image");
            image.Texture = Resources.Load<Texture2D>("Images/Design3/Training/leader-ar-indicator");
            image.Size = Size;
            image.Position = Vector2.zero;
        }
    }
}
