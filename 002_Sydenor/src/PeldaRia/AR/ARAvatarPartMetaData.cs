/*
 * Unity component storing a part's asset id, gender and frame type.
 */
using UnityEngine;

namespace PeldaRia.AR
{
    public class ARAvatarPartMetaData : MonoBehaviour
    {   
        public string AssetId;
        public string Gender;
        public string FrameType;
    }
}
