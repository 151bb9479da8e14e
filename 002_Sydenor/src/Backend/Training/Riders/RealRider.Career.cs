using Sydenor.Backend.Career.Session;

namespace Sydenor.Backend.Training.Riders
{
    public abstract partial class RealRider
    {
        public CareerTrainingSession CareerSession { get; set; }

        /// <summary>The FTP the career counts with; the rider's FTP unless set.</summary>
        public double CareerFtp { get; set; }

        public double CareerIntensityFactor => EffectiveCareerFtp > 0 && TrainingTime > 0 ? System.Math.Sqrt(PedallingExperience * 36 / TrainingTime) : 0;

        public double PedallingExperience => CareerSession?.PedallingExperience ?? 0;

        private double EffectiveCareerFtp => CareerFtp > 0 ? CareerFtp : Ftp;

        /// <summary>
        /// Pedalling earns experience as training load against the career FTP: an hour at that FTP
        /// earns 100.
        /// </summary>
        partial void OnPedalled(double power, double deltaTrainingTime)
        {
            var ftp = EffectiveCareerFtp;
            if (CareerSession == null || ftp <= 0 || power <= 0 || deltaTrainingTime <= 0)
                return;
            var intensity = power / ftp;
            CareerSession.AddPedallingExperience(intensity * intensity * deltaTrainingTime / 36);
        }
    }
}
