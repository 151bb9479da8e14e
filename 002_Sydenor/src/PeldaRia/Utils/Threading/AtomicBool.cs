using System.Threading;

namespace PeldaRia.Utils.Threading
{
    /// <summary>
    /// A bool read and written atomically; a mutable struct, so keep it in a non-readonly field.
    /// </summary>
    public struct AtomicBool
    {
        private int value;

        public bool Value
        {
            get => Volatile.Read(ref value) != 0;
            set => Interlocked.Exchange(ref this.value, value ? 1 : 0);
        }
    }
}
