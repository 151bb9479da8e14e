namespace Sydenor.Backend.ContentProvider
{
    /// <summary>
    /// Screen providing user access to the user menu
    /// </summary>
    public class UserMenuScreenAddress : BaseScreenAddress
    {
        /// <summary>
        /// No parameters, so all instances address the same user menu screen.
        /// </summary>
        public UserMenuScreenAddress() : base(ScreenType.UserMenu, AddressParameters.Empty)
        {
        }
    }
}
