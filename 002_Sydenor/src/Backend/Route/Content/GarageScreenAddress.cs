/*
 * Screen address for the garage with no address parameters. The optional avatar preset and the
 * editing flag travel only as properties. By default there is no preset and the current avatar is
 * being edited.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Avatar.Model;

namespace Sydenor.Backend.Route.Content
{
	public class GarageScreenAddress : BaseScreenAddress
	{
		public AvatarGaragePresetData Preset { get; }
		public bool IsEditingCurrentAvatar { get; set; }

		public GarageScreenAddress(AvatarGaragePresetData preset = null, bool isEditingCurrentAvatar = true) : base(ScreenType.Garage, AddressParameters.Empty)
		{
			Preset = preset;
			IsEditingCurrentAvatar = isEditingCurrentAvatar;
		}
	}
}
