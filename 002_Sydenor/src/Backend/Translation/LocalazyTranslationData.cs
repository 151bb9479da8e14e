using System.Collections.Generic;

namespace Sydenor.Backend.Translation
{
    /// <summary>
    /// The texts of one language, as served by the back end's localization resources.
    /// </summary>
    public class LocalazyTranslationData
    {
        public string Language { get; set; }

        public Dictionary<string, string> Translations { get; set; }
    }
}
