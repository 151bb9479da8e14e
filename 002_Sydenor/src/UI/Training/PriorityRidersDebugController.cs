/*
 * Exposes a rider update resolver's settings as inspector fields and writes edits back each frame.
 * Init copies the current values in; Update does nothing until Init has run.
 */
using Sydenor.Backend.Training;
using Sydenor.UI.Training.AR;
using UnityEngine;

namespace Sydenor.UI.Training
{
    public class PriorityRidersDebugController : MonoBehaviour
    {
        [Range(1, 500)]
        public int MaxPriorityRiders;

        public bool StartOrder;

        [Range(1, 20)]
        public double BinLength;

        [Range(1, 50)]
        public int BinCapacity;

        RidersUpdateResolver updateResolver;
        TrainingARController arController;

        public void Init(RidersUpdateResolver updateResolver)
        {
            this.updateResolver = updateResolver;
            StartOrder = updateResolver.AllowStartOrder;
            MaxPriorityRiders = updateResolver.PriorityRidersResolver.MaximumRiderCount;
            BinLength = updateResolver.PriorityRidersResolver.BinLength;
            BinCapacity = updateResolver.PriorityRidersResolver.BinCapacity;
        }

        void Update()
        {
            if (updateResolver == null)
                return;

            if (updateResolver.AllowStartOrder != StartOrder)
            {
                // The start-order flag changes only when a TrainingARController is on this
                // GameObject, so that the resolver and the controller stay in step. Without one,
                // the edit is ignored and is rechecked every frame.
                if(arController != null || TryGetComponent(out arController))
                {
                    updateResolver.AllowStartOrder = StartOrder;
                    arController.AllowStartOrder = StartOrder;
                }
            }
            // These are written unconditionally each frame, so the inspector values override
            // changes made to the resolver elsewhere.
            updateResolver.PriorityRidersResolver.MaximumRiderCount = MaxPriorityRiders;
            updateResolver.PriorityRidersResolver.BinLength = BinLength;
            updateResolver.PriorityRidersResolver.BinCapacity = BinCapacity;
        }
    }
}
