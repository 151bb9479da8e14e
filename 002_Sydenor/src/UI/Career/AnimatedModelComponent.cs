/*
 * Plays one of a fixed list of named animator states on a model and records the matching clip so
 * callers can ask how long it lasts. The caller's index is shifted by indexOffset before it is
 * used. Play ignores indexes that fall outside the names array or that point at a blank name.
 */
using UnityEngine;

namespace Sydenor.UI.Career
{
    public class AnimatedModelComponent : MonoBehaviour
    {
        [SerializeField] Animator animator;
        [SerializeField] string[] animationNames;
        [SerializeField] int indexOffset;
        
        /// <summary>
        /// Stays null until Play succeeds, so GetCurrentAnimationLength returns 0 before then.
        /// </summary>
        AnimationClip lastClip;

        public void Play(int index)
        {
            if (animationNames == null
                || index < 0 || index + indexOffset < 0 || animationNames.Length <= index + indexOffset
                || animationNames[index + indexOffset] == null
                || string.IsNullOrWhiteSpace(animationNames[index + indexOffset]))
                return;

            animator.Play(animationNames[index + indexOffset]);
            // Reads the clip at the same shifted position in the controller's clip array. For
            // example, with indexOffset 1, Play(2) plays animationNames[3] and stores
            // animationClips[3].
            lastClip = animator.runtimeAnimatorController.animationClips[index + indexOffset];
        }

        public float GetCurrentAnimationLength() => lastClip != null ? lastClip.length : 0f;
    }
}
