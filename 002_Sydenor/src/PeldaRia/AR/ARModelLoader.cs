using UnityEngine;

namespace PeldaRia.AR
{
    /// <summary>
    /// The biker model prefabs from Resources; without the art a placeholder object stands in,
    /// with the prefab's Animator (a controller without clips) and skeleton (every bone at the model's root).
    /// </summary>
    public static class ARModelLoader
    {
        private const string BikerMalePath = "Avatar/BikerMale";
        private const string BikerFemalePath = "Avatar/BikerFemale";

        private static GameObject bikerMale;
        private static GameObject bikerFemale;

        public static GameObject GetBikerMalePrefab() => Load(ref bikerMale, BikerMalePath);

        public static GameObject GetBikerFemalePrefab() => Load(ref bikerFemale, BikerFemalePath);

        private static GameObject Load(ref GameObject cached, string path)
        {
            if (cached == null)
                cached = Resources.Load<GameObject>(path) ?? Placeholder(path);
            return cached;
        }

        private static GameObject Placeholder(string path)
        {
            var placeholder = new GameObject(path);
            placeholder.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController();
            var skeleton = placeholder.AddComponent<Assetbundles.CharacterMainSkeleton>();
            skeleton.RootBoneCharacter = skeleton.RootBoneBike = placeholder.transform;
            skeleton.BonesCharacter = skeleton.BonesBike = new[] { placeholder.transform };
            return placeholder;
        }
    }
}
