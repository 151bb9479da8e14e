using System;
using UnityEngine;

namespace PeldaRia.Utils
{
    /// <summary>
    /// Passes on the system's low memory warning.
    /// </summary>
    public static class LowMemoryWarning
    {
        public static event Action lowMemory;

        static LowMemoryWarning()
        {
            Application.lowMemory += Invoke;
        }

        /// <summary>
        /// Raises the warning as the system would, for testing its handlers.
        /// </summary>
        public static void TestInvoke() => Invoke();

        private static void Invoke() => lowMemory?.Invoke();
    }
}
