/*
 * Pairs a pooled kudos card with its remaining seconds on screen.
 */
#nullable enable
namespace Sydenor.UI.Training.Kudos
{
    public class KudosInfoData
    {
        public KudosInfoView View { get; set; } = null!;
        public float Lifetime { get; set; }
    }
}
