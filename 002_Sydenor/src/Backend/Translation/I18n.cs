using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Sydenor.Backend.Translation
{
    /// <summary>
    /// Translation lookup. A key is looked up in the current language, then in the default
    /// language, and the key itself is returned when neither has it. Arguments are put in with
    /// string.Format; a text whose placeholders do not fit its arguments is returned unformatted.
    /// </summary>
    public class I18n
    {
        public static I18n Instance { get; } = new I18n();

        public static readonly I18nSection General = new I18nSection(Instance);
        public static readonly I18nSection Other = new I18nSection(Instance);
        public static readonly I18nSection Training = new I18nSection(Instance);
        public static readonly I18nSection Settings = new I18nSection(Instance);
        public static readonly I18nSection Dashboard = new I18nSection(Instance);
        public static readonly I18nSection Workout = new I18nSection(Instance);
        public static readonly I18nSection Backend = new I18nSection(Instance);
        public static readonly I18nSection Route = new I18nSection(Instance);

        // Keys that callers name with nameof(I18n.X).
        public static string DoneTag => Get(nameof(DoneTag));
        public static string JoinedTag => Get(nameof(JoinedTag));
        public static string NewContentItemsTitle => Get(nameof(NewContentItemsTitle));
        public static string NewContentRoutesTitle => Get(nameof(NewContentRoutesTitle));
        public static string NewContentWorkoutsTitle => Get(nameof(NewContentWorkoutsTitle));
        public static string NewContentChallengesTitle => Get(nameof(NewContentChallengesTitle));
        public static string NewContentTrainingPlansTitle => Get(nameof(NewContentTrainingPlansTitle));
        public static string CollectionTileViewWorkoutsCountLabel => Get(nameof(CollectionTileViewWorkoutsCountLabel));
        public static string WeeklyGoalsGoalsRemaining => Get(nameof(WeeklyGoalsGoalsRemaining));
        public static string WeeklyGoalsRewardToCollect => Get(nameof(WeeklyGoalsRewardToCollect));
        public static string WeeklyGoalsAllGoalsCompleted => Get(nameof(WeeklyGoalsAllGoalsCompleted));

        public string DefaultLang => "en";

        /// <summary>
        /// Language codes, in the order of SupportedLangLongs.
        /// </summary>
        public string[] SupportedLangs { get; } = { "en", "de", "fr", "es", "it", "cs" };

        public List<string> SupportedLangLongs { get; } = new List<string> { "English", "Deutsch", "Français", "Español", "Italiano", "Čeština" };

        public string Lang { get; private set; } = "en";

        public string LangLong => SupportedLangLongs[Array.IndexOf(SupportedLangs, Lang)];

        private readonly Dictionary<string, Dictionary<string, string>> texts = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// An unknown or empty code falls back to the default language.
        /// </summary>
        public void SetLang(string lang)
        {
            Lang = SupportedLangs.Contains(lang) ? lang : DefaultLang;
        }

        /// <summary>
        /// Replaces the texts of each language given; languages not given keep theirs.
        /// </summary>
        public void SetTranslations(IEnumerable<LocalazyTranslationData> translations)
        {
            lock (texts)
            {
                foreach (var data in translations.Where(t => t?.Language != null && t.Translations != null))
                    texts[data.Language] = new Dictionary<string, string>(data.Translations);
            }
        }

        public string Translate(string key, params object[] args)
        {
            if (string.IsNullOrEmpty(key))
                return key;

            var text = Find(Lang, key) ?? Find(DefaultLang, key) ?? key;
            if (args == null || args.Length == 0)
                return text;
            try
            {
                return string.Format(CultureInfo.CurrentCulture, text, args);
            }
            catch (FormatException)
            {
                return text;
            }
        }

        public static string Get(string key, params object[] args) => Instance.Translate(key, args);

        private string Find(string lang, string key)
        {
            lock (texts)
                return texts.TryGetValue(lang, out var dict) && dict.TryGetValue(key, out var text) && !string.IsNullOrEmpty(text) ? text : null;
        }
    }

    /// <summary>
    /// A group of texts of the older screens. Keys are unique over all groups, so the groups share
    /// one lookup.
    /// </summary>
    public class I18nSection
    {
        private readonly I18n i18n;

        public I18nSection(I18n i18n)
        {
            this.i18n = i18n;
        }

        /// <summary>
        /// capitalize makes the first letter upper case.
        /// </summary>
        public string Get(string key, bool capitalize = false)
        {
            var text = i18n.Translate(key);
            return capitalize && !string.IsNullOrEmpty(text) ? char.ToUpper(text[0]) + text.Substring(1) : text;
        }

        public string Get(string key, params object[] args) => i18n.Translate(key, args);
    }
}
