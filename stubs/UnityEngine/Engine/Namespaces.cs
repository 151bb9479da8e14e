// Stand-in for the small Unity namespaces (UnityEngine.Rendering, .SceneManagement, .Profiling, .Assertions, .TextCore, .Analytics, .Device, .Video, .Pool, .Networking): the members callers use.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Direct3D11 = 2, Null = 4, OpenGLES3 = 11, Metal = 16, OpenGLCore = 17, Direct3D12 = 18, Vulkan = 21 }
}

namespace UnityEngine.SceneManagement
{
    // One scene: the loop's root objects.
    public struct Scene
    {
        public string name => "Main";
        public int buildIndex => 0;
        public bool isLoaded => true;
        public bool IsValid() => true;
        public int rootCount => Player.Roots.Count;
        public GameObject[] GetRootGameObjects() => Player.Roots.Where(g => !g.dontDestroyOnLoad).ToArray();
    }
    public static class SceneManager
    {
        public static int sceneCount => 1;
        public static Scene GetActiveScene() => default;
    }
}

namespace UnityEngine.Assertions { }
namespace UnityEngine.TextCore { }
