/*
 * Draws the friend badge on leaderboard rows: a yellow surface with a matching tinted user-star
 * icon. Its layout rounds the corners by half the height to make a pill, a radius of 23.5 at the
 * 64 by 47 size the row sets. It also centres the icon.
 */
using PeldaRia.UI;
using Sydenor.UI.Common.Consts;
using UnityEngine;


namespace Sydenor.UI.GlobalChallenge.Content
{
	public class GlobalChallengeLeaderboardEntryFriendView : UIView
	{
		UIImage friendIconImage;

		protected override void Initialize()
		{
			base.Initialize();

			BackgroundColor = Colors.Design3.NonContextual.JonquilYellow.Surface;

			friendIconImage = UIRect.Create<UIImage>(transform, "friendIconImage");
			friendIconImage.Sprite = Resources.Load<Sprite>("Images/Design3/GlobalChallenge/Icons/icon-user-star");
			friendIconImage.Size = new Vector2(32f, 32f);
			friendIconImage.Color = Colors.Design3.NonContextual.JonquilYellow.Default;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			SetCornerRadius(Height / 2f);
			friendIconImage.Center = new Vector2(Width / 2f, Height / 2f);
		}
	}
}
