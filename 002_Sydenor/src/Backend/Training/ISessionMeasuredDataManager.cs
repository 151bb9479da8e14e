namespace Sydenor.Backend.Training
{
    /// <summary>
    /// Per-user container entry; nothing resolves a member of it yet.
    /// </summary>
    public interface ISessionMeasuredDataManager
    {
    }
}
