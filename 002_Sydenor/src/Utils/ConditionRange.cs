/*
 * Validation condition that parses the value as a double and passes when it lies in an inclusive
 * range. The bounds are either fixed or read from delegates at each check, and a delegate supplies
 * the error message.
 */
using System;
using PeldaRia.Backend.Utils;

namespace Sydenor.Utils
{
    public class ConditionRange : ConditionWithDynamicErrorMessage
    {
        private readonly Func<double> getValueFrom;
        private readonly Func<double> getValueTo;

        public ConditionRange(double from, double to, Func<string> getErrorMessageFunc) : base(getErrorMessageFunc)
        {
            // Fixed bounds are wrapped in lambdas so that both constructors share one Validate
            // path.
            getValueFrom = () => from;
            getValueTo = () => to;
        }

        public ConditionRange(Func<double> getValueFrom, Func<double> getValueTo, Func<string> getErrorMessageFunc) : base(getErrorMessageFunc)
        {
            this.getValueFrom = getValueFrom;
            this.getValueTo = getValueTo;
        }

        public override bool Validate(object value)
        {
            // Text that TryParseDouble rejects fails. With a range of 1 to 10, "10" passes and
            // "10.5" fails.
            if (!ParserUtils.TryParseDouble((string)value, out var d))
            {
                return false;
            }
            
            return getValueFrom() <= d && d <= getValueTo();
        }
    }
}
