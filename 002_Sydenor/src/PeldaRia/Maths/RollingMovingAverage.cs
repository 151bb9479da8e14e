using System.Collections.Generic;
using System.Linq;

namespace PeldaRia.Maths
{
    /// <summary>
    /// Mean of the last values pushed, up to the size given; a push beyond it drops the oldest.
    /// </summary>
    public class RollingMovingAverage
    {
        private readonly Queue<double> buffer = new Queue<double>();

        private readonly int size;

        public IReadOnlyCollection<double> Buffer => buffer;

        public double Value => buffer.Count == 0 ? 0 : buffer.Average();

        public RollingMovingAverage(int size)
        {
            this.size = size;
        }

        public void Push(double value)
        {
            buffer.Enqueue(value);
            if (buffer.Count > size)
            {
                buffer.Dequeue();
            }
        }

        public void Clear() => buffer.Clear();
    }
}
