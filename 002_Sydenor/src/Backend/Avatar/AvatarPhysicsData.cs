namespace Sydenor.Backend.Avatar
{
    /// <summary>
    /// The physical properties a bike part is ranked by.
    /// </summary>
    public static class AvatarPhysicsData
    {
        public enum Type
        {
            Weight,
            Aero
        }
    }
}
