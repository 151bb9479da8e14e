// Stand-in for the app maker's Sydenor.LottieLib: the animation asset type loaded from resources; it holds the animation's JSON and plays nothing.
using UnityEngine;

namespace Sydenor.LottieLib
{
    public class LottieAnimationAsset : ScriptableObject
    {
        public string Json;
    }
}
