/*
 * Validation condition that passes when the value equals a string fetched from the delegate at
 * each check, so the target can change after construction.
 */
using System;

namespace Sydenor.Utils
{
    public class ConditionEqual : Condition
    {
        private readonly Func<string> getStringToCompare;
        
        public ConditionEqual(Func<string> getStringToCompare, string message) : base(message)
        {
            this.getStringToCompare = getStringToCompare;
        }
        
        public override bool Validate(object value)
        {
            // The cast throws for non-string values; a null value matches only a null target.
            return getStringToCompare() == (string)value;
        }
    }
}
