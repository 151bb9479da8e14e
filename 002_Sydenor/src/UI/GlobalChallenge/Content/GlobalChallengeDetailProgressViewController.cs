/*
 * Holds the user profile returned by GetUser, read once in Awake. The detail progress view reads
 * its unit system to format distances.
 */
using Caliburn.Micro;
using PeldaRia.UI.Controller;
using Sydenor.Backend.Translation;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Model;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.GlobalChallenge.Tiles.Widgets;


namespace Sydenor.UI.GlobalChallenge.Content
{
	public class GlobalChallengeDetailProgressViewController : ViewController
	{
		public IUserProfile User { get; private set; }

		protected override void Awake()
		{
			base.Awake();

			User = IoC.Get<IUserProfileManager>().GetUser();
		}
	}
}
