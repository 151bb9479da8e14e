namespace Sydenor.Backend.Device.Commands
{
    /// <summary>
    /// Simulation mode: slope as a fraction (0.05 is 5%) and the wind resistance coefficient.
    /// </summary>
    public class SimModeParameters
    {
        public SimModeParameters(double slope, double windResistanceCoefficient)
        {
            Slope = slope;
            WindResistanceCoefficient = windResistanceCoefficient;
        }

        public double Slope { get; }

        public double WindResistanceCoefficient { get; }

        public override string ToString() => $"Slope: {Slope}, Cw: {WindResistanceCoefficient}";
    }
}
