namespace Sydenor.Backend.Training.Physics
{
    /// <summary>
    /// Physical properties of a bike: its mass (kg), rolling resistance coefficient, the drag
    /// area of bike and rider (m²) and the drivetrain efficiency.
    /// </summary>
    public class BikePhysicalModelProperties
    {
        public static readonly BikePhysicalModelProperties DefaultRoad = new BikePhysicalModelProperties(8.0, 0.004, 0.32, 0.976);

        public BikePhysicalModelProperties(double weight, double rollingResistance, double dragArea, double drivetrainEfficiency)
        {
            Weight = weight;
            RollingResistance = rollingResistance;
            DragArea = dragArea;
            DrivetrainEfficiency = drivetrainEfficiency;
        }

        public double Weight { get; }
        public double RollingResistance { get; }
        public double DragArea { get; }
        public double DrivetrainEfficiency { get; }
    }
}
