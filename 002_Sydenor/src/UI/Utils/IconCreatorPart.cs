/*
 * Holds three camera references and a set of parent transforms as public serialized fields, with
 * no logic of its own.
 */
using PeldaRia.UI.Controller;
using Unity.Mathematics;
using UnityEngine;

namespace Sydenor.UI.Utils
{
    public class IconCreatorPart : MonoBehaviour
    {
        public Camera Camera;
        public Camera CameraBlack;
        public Camera CameraWhite;
        public Transform[] Parents;
    }
}
