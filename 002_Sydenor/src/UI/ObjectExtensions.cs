namespace Sydenor.UI
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Destroys the engine object (a game object, or a component alone) at the end of the frame.
        /// </summary>
        public static void Destroy(this UnityEngine.Object obj) => UnityEngine.Object.Destroy(obj);
    }
}
