namespace Sydenor.UI.Login
{
    /// <summary>
    /// Apple TV login screen: the desktop layout driven only by the remote's navigation. The
    /// social buttons and the forgotten-password link hide themselves on tvOS.
    /// </summary>
    public class LoginScreenAppleTv : LoginScreenDesktop
    {
    }
}
