/*
 * Maps a drafting display unit to its translated settings label; Percent and Watt get localized
 * strings, and any other value falls back to a fixed English text.
 */
using Sydenor.Backend.Translation;
using UnityEngine;

namespace Sydenor.UI.Training.Drafting
{
  public static class DraftingDisplayUnitExtension
  {
    public static string HumanReadableValue(this DraftingDisplayUnit thiz)
    {
      switch (thiz)
      {
        case DraftingDisplayUnit.Percent:
          return I18n.Settings.Get("settingsDraftingSavingPercent");
        case DraftingDisplayUnit.Watt:
          return I18n.Settings.Get("settingsDraftingSavingWatt");
      }

      return "Unknown value";
    }
  }
}
