namespace Sydenor.Backend.Training.Sample
{
    /// <summary>
    /// The running stats of one attribute over the whole activity.
    /// </summary>
    public class ActivityValuesBuffer
    {
        private double sum;

        public int Count { get; private set; }
        public double Average => Count == 0 ? double.NaN : sum / Count;
        public double Maximum { get; private set; } = double.NaN;

        public void Add(double value)
        {
            if (double.IsNaN(value))
                return;
            sum += value;
            Count++;
            Maximum = double.IsNaN(Maximum) ? value : System.Math.Max(Maximum, value);
        }
    }
}
