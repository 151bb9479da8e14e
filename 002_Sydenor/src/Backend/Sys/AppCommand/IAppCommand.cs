namespace Sydenor.Backend.Sys.AppCommand
{
    /// <summary>
    /// A request to the app; its type selects the processor that carries it out.
    /// </summary>
    public interface IAppCommand
    {
    }
}
