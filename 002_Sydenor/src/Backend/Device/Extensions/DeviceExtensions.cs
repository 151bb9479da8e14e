using System;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.Device.Extensions
{
    public static class DeviceExtensions
    {
        /// <summary>
        /// Produces "Type: Value" pairs joined by commas; the result is empty when there are no
        /// values.
        /// </summary>
        public static string SamplesToString(this BaseDevice device)
        {
            return string.Join(", ", device.CurrentValues.Select(x => $"{x.Type.ToString()}: {x.Value}"));
        }

        /// <summary>
        /// PowerBalance defaults to 50 and the other listed attributes to 0. Any other attribute
        /// throws.
        /// </summary>
        public static double DefaultValue(this SydenorAttribute attribute)
        {
            switch (attribute)
            {
                case SydenorAttribute.Power:
                case SydenorAttribute.Cadence:
                case SydenorAttribute.HeartRate:
                case SydenorAttribute.Speed:
                    return 0;
                case SydenorAttribute.PowerBalance:
                    return 50;
                default:
                    throw new ArgumentOutOfRangeException(nameof(attribute), attribute, null);
            }
        }

        /// <summary>
        /// Sort keys are spaced by 10 so new attributes can be inserted between existing ones.
        /// </summary>
        private static Dictionary<SydenorAttribute, int> AttributesOrder = new Dictionary<SydenorAttribute, int>
        {
            {SydenorAttribute.Power, 10},
            {SydenorAttribute.Cadence, 20},
            {SydenorAttribute.HeartRate, 30},
            {SydenorAttribute.PowerBalance, 40},
            {SydenorAttribute.Speed, 50},
        };

        /// <summary>
        /// Attributes not in the table get 100, so they sort after all listed ones.
        /// </summary>
        public static int Order(this SydenorAttribute attribute) => AttributesOrder.TryGetValue(attribute, out var val) ? val : 100;
    }
}
