namespace Sydenor.UI.Common.Screens
{
    /// <summary>
    /// Marks the uGUI screens laid out for high resolutions; only these are rescaled.
    /// </summary>
    public interface IHighResScreen
    {
    }
}
