/*
 * Formats an untyped value with ToString, giving null for a null value, and offers numeric
 * conversions that turn failures into zero.
 */
namespace Sydenor.UI.Common.Formatting
{
    using System;
    using UnityEngine;

    public class ApiValueFormatter : ApiBaseFormatter
    {
        protected ApiValueFormatter(object value, string localazyKey = null, string iconUrl = null, Color? textColor = null) : base(localazyKey, iconUrl, textColor)
        {
            Value = value;
        }

        protected object Value { get; }

        public override string GetFormattedValue()
        {
            return Value?.ToString();
        }

        /// <summary>
        /// Any conversion failure yields 0, for example a non-numeric string. A null value also
        /// gives 0 through Convert, so bad input cannot be told apart from a real zero.
        /// </summary>
        protected static double GetDouble(object value)
        {
            try
            {
                return Convert.ToDouble(value);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Converts through Int32 but returns a double. Fractions round to the nearest even
        /// integer, so 2.5 gives 2, and values outside the Int32 range yield 0.
        /// </summary>
        protected static double GetInt(object value)
        {
            try
            {
                return Convert.ToInt32(value);
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }
}
