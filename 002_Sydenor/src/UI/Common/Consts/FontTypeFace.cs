/*
 * Chooses between proportional and monospaced fonts.
 */
namespace Sydenor.UI.Common.Consts
{
    public enum FontTypeFace
    {
        Proportional,
        Monospaced
    }
}
