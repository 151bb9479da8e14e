using System;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.Device.ClassicTrainers
{
    /// <summary>
    /// A trainer without power measurement at one resistance level: its power curve gives the watts
    /// for a wheel speed (km/h) as a polynomial, lowest order first.
    /// </summary>
    public class ClassicTrainerParameters
    {
        public string TrainerId { get; set; }
        public string Name { get; set; }
        public string Brand { get; set; }
        public bool IsClassicTrainer { get; set; }
        public string ResistanceLevel { get; set; }
        public IReadOnlyList<double> PowerCurve { get; set; } = Array.Empty<double>();

        /// <summary>
        /// Watts at the speed; never below zero.
        /// </summary>
        public double PowerAtSpeed(double speedKmh)
        {
            var power = PowerCurve.Select((coefficient, order) => coefficient * Math.Pow(speedKmh, order)).Sum();
            return Math.Max(0, power);
        }
    }

    /// <summary>
    /// The stored form of the chosen classic trainer.
    /// </summary>
    [Serializable]
    public class ClassicTrainerData
    {
        public string TrainerId;
        public string Name;
        public string Brand;
        public string ResistanceLevel;
        public List<double> PowerCurve = new();
    }

    public static class ClassicTrainerParametersConvertor
    {
        public static ClassicTrainerData ToData(ClassicTrainerParameters parameters) => new()
        {
            TrainerId = parameters.TrainerId,
            Name = parameters.Name,
            Brand = parameters.Brand,
            ResistanceLevel = parameters.ResistanceLevel,
            PowerCurve = parameters.PowerCurve.ToList(),
        };

        public static ClassicTrainerParameters ToTrainerParameters(ClassicTrainerData data) => new()
        {
            TrainerId = data.TrainerId,
            Name = data.Name,
            Brand = data.Brand,
            IsClassicTrainer = true,
            ResistanceLevel = data.ResistanceLevel,
            PowerCurve = data.PowerCurve?.ToList() ?? new List<double>(),
        };
    }
}
