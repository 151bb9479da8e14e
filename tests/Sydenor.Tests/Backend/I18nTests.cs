/*
 * Checks the lookup order of the shared I18n instance: current language, then the default
 * language, then the key itself. It also checks format arguments, badly formatted text and that an
 * unknown language code falls back to the default. The finally block resets the language because
 * the instance is shared.
 */
using System.Collections.Generic;
using Sydenor.Backend.Translation;
using Xunit;

namespace Sydenor.Tests.Backend
{
    public class I18nTests
    {
        [Fact]
        public void LookupFallsBackToDefaultLanguageThenToKey()
        {
            var i18n = I18n.Instance;
            i18n.SetTranslations(new[]
            {
                new LocalazyTranslationData { Language = "en", Translations = new Dictionary<string, string> { ["TestOnlyInEnglish"] = "{0} riders", ["TestBoth"] = "Ride" } },
                new LocalazyTranslationData { Language = "de", Translations = new Dictionary<string, string> { ["TestBoth"] = "Fahrt", ["TestBadFormat"] = "{1}" } }
            });
            try
            {
                i18n.SetLang("de");
                Assert.Equal("Fahrt", I18n.Get("TestBoth"));
                // The key is missing in de, so the en text "{0} riders" is used and formatted with
                // 3.
                Assert.Equal("3 riders", I18n.Get("TestOnlyInEnglish", 3));
                Assert.Equal("TestMissing", I18n.Get("TestMissing"));
                // "{1}" with a single argument cannot be formatted, so the raw text comes back
                // unchanged.
                Assert.Equal("{1}", I18n.Get("TestBadFormat", 1));
                Assert.Equal("Fahrt", I18n.Training.Get("TestBoth", true));

                // An unknown language code leaves Lang at DefaultLang.
                i18n.SetLang("xx");
                Assert.Equal(i18n.DefaultLang, i18n.Lang);
            }
            finally
            {
                i18n.SetLang(i18n.DefaultLang);
            }
        }
    }
}
