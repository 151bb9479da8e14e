using MPCommon.Messages;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.AR.RiderTitle
{
    /// <summary>
    /// Floating kudos icon above a rider; shows for five seconds, drifting down while fading in and
    /// out.
    /// </summary>
    public class RiderKudosView : UIRect
    {
        private const float KudosSecondsToShow = 5f;

        private float kudosTimeLeft;

        private UIImage kudosImage;

        /// <summary>
        /// The sprites are static so every label shares one loaded copy; they are loaded on first
        /// Initialize only.
        /// </summary>
        private static Sprite niceIcon;

        private static Sprite goAheadIcon;

        private static Sprite followMeIcon;

        protected override void Initialize()
        {
            base.Initialize();
            kudosTimeLeft = 0;
            if (niceIcon is null)
            {
                niceIcon = Resources.Load<Sprite>("Images/Design3/Training/icon-kudos-nice");
            }

            if (goAheadIcon is null)
            {
                goAheadIcon = Resources.Load<Sprite>("Images/Design3/Training/icon-kudos-go-ahead");
            }

            if (followMeIcon is null)
            {
                followMeIcon = Resources.Load<Sprite>("Images/Design3/Training/icon-kudos-follow-me");
            }

            kudosImage = Create<UIImage>(transform, "kudosImage");
            // Turned on to set size and position, then hidden until ShowKudos.
            kudosImage.Active = true;
            Size = new Vector2(84, 71);
            kudosImage.Size = Size;
            kudosImage.Position = Vector2.zero;
            kudosImage.Active = false;
        }

        public void ShowKudos(KudosType type)
        {
            kudosImage.Sprite = type switch
            {
                KudosType.FollowMe => followMeIcon,
                KudosType.Nice => niceIcon,
                KudosType.GoAhead => goAheadIcon,
                _ => null
            };

            // An unknown kudos type leaves the image hidden and does not restart the timer.
            if (kudosImage.Sprite == null)
            {
                return;
            }

            kudosTimeLeft = KudosSecondsToShow;
            // Starts transparent; LateUpdate raises the alpha over the first part of the
            // animation.
            kudosImage.Alpha = 0;
            kudosImage.Active = true;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            kudosImage.Active = false;
        }

        private void LateUpdate()
        {
            // The hidden image doubles as the "no kudos running" flag.
            if (!kudosImage.Active)
            {
                return;
            }

            kudosTimeLeft -= Time.deltaTime;

            if (kudosTimeLeft <= 0)
            {
                kudosImage.Active = false;
                return;
            }

            // Eleven keyframes of Y offset sampled evenly over the five seconds; at 2.5 seconds
            // the progress is 0.5, giving index 5 and Y 0.
            float[] animationY = { 72, 24, 10, 6, 3, 0, -3,-6,-10,-24, -72 };
            float timeLeft = 1 - (kudosTimeLeft / KudosSecondsToShow);
            var floatingIndex = Mathf.Clamp(timeLeft * (animationY.Length -1), 0, animationY.Length - 1);
            var index = Mathf.FloorToInt(floatingIndex);
            var next = Mathf.CeilToInt(floatingIndex);
            var posY = Mathf.Lerp(animationY[index], animationY[next], floatingIndex - index);

            float halfAlphaTime = 0.5f;
            float multiplier = 6;
            float alphaOffset = 3;
            // Alpha is 3 - |6 * (progress - 0.5)|, clamped to 0..1: it fades in over the first
            // sixth, stays full for the middle two thirds and fades out over the last sixth.
            float z = (timeLeft - halfAlphaTime) * multiplier;
            float alpha = alphaOffset - Mathf.Abs(z);

            kudosImage.Position = new Vector2(0, posY);
            kudosImage.Alpha = Mathf.Clamp01(alpha);
        }
    }
}
