/*
 * Chooses whether a drafting value is shown as a percentage or in watts.
 */
namespace Sydenor.UI.Training.Drafting
{
  public enum DraftingDisplayUnit
  {
    Percent,
    Watt
  }
}
