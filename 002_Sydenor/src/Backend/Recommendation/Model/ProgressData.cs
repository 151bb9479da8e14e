/*
 * Copies a progress contract's current and target counts into a read-only object, and rejects a
 * null contract with ArgumentNullException.
 */
using ArApp.Bff.Model.Response;
using System;

namespace Sydenor.Backend.Recommendation.Model
{
    public class ProgressData
    {
        public int Current { get; }
        public int CurrentOnModifiedRide { get; }
        public int Target { get; }

        public ProgressData(ProgressContractData contractData)
        {
            if (contractData == null)
            {
                throw new ArgumentNullException(nameof(contractData),
                    "Progress contract data cannot be null.");
            }

            Current = contractData.Current;
            Target = contractData.Target;
            // The value comes from the contract's CurrentOnInvalidRide field.
            CurrentOnModifiedRide = contractData.CurrentOnInvalidRide;
        }
    }
}
