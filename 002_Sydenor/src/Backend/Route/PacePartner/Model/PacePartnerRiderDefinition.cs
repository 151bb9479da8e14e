using System;

namespace Sydenor.Backend.Route.PacePartner.Model
{
    public class PacePartnerRiderDefinition
    {
        public int Id { get; }
        public float Wkg { get; }
        public int Ftp { get; }
        public float Weight { get; }
        public PacePartnerPassTable PassTable { get; }
        public PacePartnerPass InitialPass { get; private set; }

        /// <summary>
        /// Constructor for a custom pace partner (e.g. rival / local).
        /// </summary>
        public PacePartnerRiderDefinition(int id, float wkg, int ftp, float weight, PacePartnerPassTable passTable)
        {
            Id = id;
            Wkg = wkg;
            Ftp = ftp;
            Weight = weight;
            PassTable = passTable;
        }

        /// <summary>
        /// Set initial pass which was loaded at route init.
        /// </summary>
        public void SetInitialPass(PacePartnerPass pass)
        {
            // The initial pass can be set only once; a second call throws, even with the same
            // pass.
            if (InitialPass != null)
            {
                throw new InvalidOperationException("Initial pass has already been set.");
            }

            InitialPass = pass ?? throw new ArgumentNullException(nameof(pass));
        }
    }
}
