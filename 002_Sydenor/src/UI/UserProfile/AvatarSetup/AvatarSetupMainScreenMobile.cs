/*
 * Mobile variant that adds nothing to the shared base screen.
 */
using Sydenor.Backend.Avatar.Model;

namespace Sydenor.UI.UserProfile.AvatarSetup
{
	public class AvatarSetupMainScreenMobile : AvatarSetupMainScreenBase
	{
	}
}
