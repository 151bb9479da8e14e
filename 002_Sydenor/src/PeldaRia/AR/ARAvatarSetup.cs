using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace PeldaRia.AR
{
    /// <summary>
    /// Sits on an avatar model and holds one part object per category under it: a new part of a
    /// category replaces the old one and takes the category's color. Drawing is the engine's.
    /// </summary>
    public class ARAvatarSetup : MonoBehaviour
    {
        private const string BodyCategory = "body";

        private readonly Dictionary<string, GameObject> parts = new Dictionary<string, GameObject>();
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        private Animator animator;

        public bool GarageAvatar { get; set; }

        public void Init(bool initAnimations = true)
        {
            animator = GetComponentInChildren<Animator>();
            if (animator != null)
                animator.enabled = initAnimations;
        }

        public void SetupExistingPart(GameObject partPrefab, string category, Color color)
        {
            if (partPrefab == null)
                return;
            if (parts.TryGetValue(category, out var old) && old != null)
                Destroy(old);
            parts[category] = Instantiate(partPrefab, transform);
            SetupPartModelColor(category, color);
        }

        /// <summary>
        /// The part replaces the current one when its load finishes, unless this avatar is gone by then.
        /// </summary>
        public async void ScheduleSetupPart(Task<GameObject> partLoadTask, string category, Color color)
        {
            var part = await partLoadTask;
            if (this != null && part != null)
                SetupExistingPart(part, category, color);
        }

        public void SetupPartModelColor(string category, Color color)
        {
            colors[category] = color;
            if (parts.TryGetValue(category, out var part) && part != null)
                foreach (var r in part.GetComponentsInChildren<Renderer>())
                    r.material.color = color;
        }

        public void SetBodyColoredPartsColor(Color color) => SetupPartModelColor(BodyCategory, color);

        public void GetWheels(ref Transform wheelFront, ref Transform wheelRear)
        {
            var skeleton = GetComponentInChildren<Assetbundles.CharacterMainSkeleton>();
            if (skeleton == null || skeleton.BonesBike == null)
                return;
            wheelFront = skeleton.BonesBike[skeleton.frontWheelIndex];
            wheelRear = skeleton.BonesBike[skeleton.rearWheelIndex];
        }

        public void ResetAnimator()
        {
            if (animator == null)
                animator = GetComponentInChildren<Animator>();
            if (animator == null)
                return;
            animator.enabled = false;
            animator.enabled = true;
        }
    }
}
