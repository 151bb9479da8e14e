/*
 * Exposes the priority-rider tuning of a RidersUpdateResolver as inspector fields on a Unity
 * component, so the values can be changed while the app is running. Init copies the resolver's
 * current values into the fields. After that, Update writes the fields back every frame, so Init
 * must run first, and inspector values override changes made to the resolver elsewhere.
 */
using UnityEngine;
using Sydenor.Backend.Training;
using Sydenor.UI.Training.AR;

namespace Sydenor.Backend.Training
{
    public class PriorityRidersDebugController : MonoBehaviour
    {
        [Range(1f, 500f)]
        public int MaxPriorityRiders;

        public bool StartOrder;

        [Range(1f, 20f)]
        public double BinLength;

        [Range(1f, 50f)]
        public int BinCapacity;

        private RidersUpdateResolver updateResolver;
        private TrainingARController arController;

        public void Init(RidersUpdateResolver updateResolver)
        {
            this.updateResolver = updateResolver;
            StartOrder = updateResolver.AllowStartOrder;
            MaxPriorityRiders = updateResolver.PriorityRidersResolver.MaximumRiderCount;
            BinLength = updateResolver.PriorityRidersResolver.BinLength;
            BinCapacity = updateResolver.PriorityRidersResolver.BinCapacity;
        }

        private void Update()
        {
            // Before Init there is no resolver, so the component does nothing.
            if (updateResolver == null)
            {
                return;
            }

            //Set start order
            if (updateResolver.AllowStartOrder != StartOrder)
            {
                // The start order is applied only when a TrainingARController is found on the same
                // GameObject; once found, it is cached. Without one, the resolver keeps its old
                // value and the lookup repeats every frame.
                if (arController!=null || TryGetComponent(out arController))
                {
                    updateResolver.AllowStartOrder = StartOrder;
                    arController.AllowStartOrder = StartOrder;
                }
            }

            //Set max priority riders
            updateResolver.PriorityRidersResolver.MaximumRiderCount = MaxPriorityRiders;

            //Set bin length
            updateResolver.PriorityRidersResolver.BinLength = BinLength;
            
            //Set bin capacity
            updateResolver.PriorityRidersResolver.BinCapacity = BinCapacity;
        }
    }
}
