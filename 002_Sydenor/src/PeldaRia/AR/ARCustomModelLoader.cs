// Stand-in for the AR renderer's cache of custom models downloaded for route objects: the stand-in
// renderer loads no model, so there is nothing to unload.
using System.Threading.Tasks;

namespace PeldaRia.AR
{
    public static class ARCustomModelLoader
    {
        public static Task UnloadAllAndClearAsync() => Task.CompletedTask;
    }
}
