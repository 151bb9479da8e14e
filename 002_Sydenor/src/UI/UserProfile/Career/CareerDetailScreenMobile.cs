/*
 * Mobile career screen that uses the shared base layout unchanged.
 */
namespace Sydenor.UI.UserProfile.Career {

    public class CareerDetailScreenMobile : CareerDetailScreenBase {
    }
}
