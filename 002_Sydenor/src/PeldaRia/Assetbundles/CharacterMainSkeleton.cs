using UnityEngine;

namespace PeldaRia.Assetbundles
{
    /// <summary>
    /// The bones of a rider model (character and bike), set in the model's prefab; the index
    /// fields point into the bone arrays.
    /// </summary>
    public class CharacterMainSkeleton : MonoBehaviour
    {
        public Transform RootBoneCharacter;
        public Transform RootBoneBike;
        public Transform[] BonesCharacter;
        public Transform[] BonesBike;
        public int pelvisIndex;
        public int headIndex;
        public int footIndex;
        public int handIndex;
        public int frontWheelIndex;
        public int rearWheelIndex;
    }
}
