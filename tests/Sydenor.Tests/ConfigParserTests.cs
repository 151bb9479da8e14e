/*
 * Feeds ConfigParser text for named sections and reads it back through its typed getters, and
 * shows SimpleCryptor refusing an encoded value.
 */
using System;
using System.Security.Cryptography;
using PeldaRia.Configurations;
using PeldaRia.Utils.Security;
using Xunit;

namespace Sydenor.Tests
{
    public class ConfigParserTests
    {
        private enum Flag { Unknown, First, Second }

        [Fact]
        public void A_later_section_overrides_and_values_read_as_their_types()
        {
            var parser = new ConfigParser();
            // The Tests section is parsed after Release, and its lower-case url still replaces
            // Url, so keys match regardless of case.
            parser.ParseString("Url = https://release.example\nCount = 3\nRatio = 0.5\nOn = true\nFlags = Second, nope, first", ConfigParserSection.Release);
            parser.ParseString("# a comment\nurl = https://tests.example", ConfigParserSection.Tests);

            Assert.Equal("https://tests.example", parser.GetValue("Url"));
            Assert.Equal(3, parser.GetIntValue("Count"));
            Assert.Equal(0.5, parser.GetDoubleValue("Ratio"));
            Assert.True(parser.GetBoolValue("On"));
            // The unknown name is dropped, first matches First ignoring case, Flag.Unknown is
            // present too, and the result is in enum order.
            Assert.Equal(new[] { Flag.Unknown, Flag.First, Flag.Second }, parser.GetSortedSet("Flags", Flag.Unknown));
        }

        [Fact]
        public void Missing_or_unreadable_values_give_the_default()
        {
            var parser = new ConfigParser();
            // The trailing comma makes the count unreadable as an int, so the passed default 7
            // comes back.
            parser.ParseString("Count = 0,\nWhen = someday", ConfigParserSection.Release);

            Assert.Equal(7, parser.GetIntValue("Count", 7));
            Assert.Null(parser.GetDateTimeValue("When"));
            Assert.Null(parser.GetEnum<Flag>("Missing"));
            Assert.False(parser.GetBoolValue("Missing"));
        }

        [Fact]
        public void Encoded_values_cannot_be_read_without_the_key()
        {
            Assert.Throws<CryptographicException>(() => SimpleCryptor.DecryptAscii("c2VjcmV0"));
        }
    }
}
