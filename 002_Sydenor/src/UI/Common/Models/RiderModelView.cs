/*
 * Base for rider views. It finds the model's Animator, gets the wheel transforms, and keeps the
 * model at the rotation from GetModelRotation. CopyAnimatorValues snapshots the float, bool and
 * int parameters and the layer-0 state of a source animator and sets delayCopyChanges.
 * UpdateModelTransform, run from FixedUpdate and OnEnable, applies that snapshot once the target
 * animator is initialized, then clears the flag. A gender string chooses the male or female biker
 * prefab.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.UI.Utils;
using PeldaRia.AR;
using PeldaRia.Assetbundles;
using PeldaRia.UI.Util;
using UnityEngine;

namespace Sydenor.UI.Common.Models
{
    public abstract class RiderModelView : BaseModelView
    {
        private Transform wheelRear;
        private Transform wheelFront;
        private Animator animator;
        /// <summary>
        /// Set by CopyAnimatorValues; cleared after DelayedCopyAnimatorValues has applied the
        /// snapshot.
        /// </summary>
        private bool delayCopyChanges;

        private AnimatorControllerParameter[] oldParameters;
        private ParameterData[] oldAnimatorValues;
        private AnimatorStateInfo clipInfo0;

        public override async Task Setup(Backend.Avatar.Model.UserAvatarSetup setup, CancellationToken ct = default)
        {
            await base.Setup(setup, ct);
            if (ct.IsCancellationRequested) return;
            avatarSetup.GetWheels(ref wheelFront, ref wheelRear);

            // On a repeat Setup, the previously cached animator is the source. InitAnimator inside
            // CopyAnimatorValues rebinds the field to the current model, so values flow from old
            // to new.
            if (animator != null)
            {
                CopyAnimatorValues(animator);
            }
            else
            {
                InitAnimator();
            }
        }

        private void InitAnimator()
        {
            if (model != null)
            {
                animator = model.GetComponent<Animator>();
            }
        }

        public void CopyAnimatorValues(Animator animatorRef)
        {
            InitAnimator();
            if (animatorRef == null) return;

            delayCopyChanges = true;

            // Copy current animation state from animatorRef to animator
            oldParameters = animatorRef.parameters;
            // Trigger parameters have no case and are not copied. ParameterData is a struct, so
            // elements are written in place.
            oldAnimatorValues = new ParameterData[oldParameters.Length];
            for (var i = 0; i < oldParameters.Length; i++)
            {
                switch (oldParameters[i].type)
                {
                    case AnimatorControllerParameterType.Float:
                        oldAnimatorValues[i].FloatValue = animatorRef.GetFloat(oldParameters[i].nameHash);
                        break;
                    case AnimatorControllerParameterType.Bool:
                        oldAnimatorValues[i].BoolValue = animatorRef.GetBool(oldParameters[i].nameHash);
                        break;
                    case AnimatorControllerParameterType.Int:
                        oldAnimatorValues[i].IntValue = animatorRef.GetInteger(oldParameters[i].nameHash);
                        break;
                }
            }

            clipInfo0 = animatorRef.GetCurrentAnimatorStateInfo(0);
        }

        private void DelayedCopyAnimatorValues()
        {
            for (var i = 0; i < oldParameters.Length; i++)
            {
                switch (oldParameters[i].type)
                {
                    case AnimatorControllerParameterType.Float:
                        animator.SetFloat(oldParameters[i].nameHash, oldAnimatorValues[i].FloatValue);
                        break;
                    case AnimatorControllerParameterType.Bool:
                        animator.SetBool(oldParameters[i].nameHash, oldAnimatorValues[i].BoolValue);
                        break;
                    case AnimatorControllerParameterType.Int:
                        animator.SetInteger(oldParameters[i].nameHash, oldAnimatorValues[i].IntValue);
                        break;
                }
            }

            // Jumps with zero fade on layer 0 only if the state exists there. Modulo 1 keeps just
            // the position within a loop, so 2.3 becomes 0.3.
            if (animator.HasState(0, clipInfo0.fullPathHash))
            {
                animator.CrossFade(clipInfo0.fullPathHash, 0, 0, clipInfo0.normalizedTime % 1);
            }
            delayCopyChanges = false;
        }

        protected override GameObject GetModelSkeleton(string gender)
        {
            // Any value other than "male" or "female" falls back to the male prefab.
            var prefab = gender switch
            {
                "male" => ARModelLoader.GetBikerMalePrefab(),
                "female" => ARModelLoader.GetBikerFemalePrefab(),
                _ => ARModelLoader.GetBikerMalePrefab()
            };
            return prefab;
        }

        protected override async Task SetupModelAsync(Backend.Avatar.Model.UserAvatarSetup setup, CancellationToken ct = default)
        {
            await base.SetupModelAsync(setup, ct);
            if (ct.IsCancellationRequested) return;
            if (!animator) InitAnimator();
        }

        private void FixedUpdate()
        {
            if (model != null) UpdateModelTransform();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (model != null) UpdateModelTransform();
        }

        private void UpdateModelTransform()
        {
            // Waits for animator.isInitialized, since the snapshot cannot be applied before the
            // animator has initialized.
            if (delayCopyChanges && animator != null && animator.isInitialized)
            {
                DelayedCopyAnimatorValues();
            }

            if (model != null)
            {
                var oldRotation = GetModelRotation();
                model.transform.localRotation = oldRotation;
            }
        }

        /// <summary>
        /// Only the field matching the parameter's type is filled and read.
        /// </summary>
        protected struct ParameterData
        {
            public bool BoolValue;
            public int IntValue;
            public float FloatValue;
        }
    }
}
