/*
 * Validates whole login forms: a valid form leaves no field message, and each failing field gets
 * its own localised message.
 */
using System.Collections.Generic;
using Sydenor.Backend.Translation;
using Sydenor.UI.Login;
using Xunit;

namespace Sydenor.Tests.UI
{
    public class LoginInputValidatorTests
    {
        [Fact]
        public void LoginFormNeedsAnEmailAndAPasswordAndReportsOneMessagePerField()
        {
            var validator = new LoginInputValidator();

            // Spaces around the address do not make it invalid.
            Assert.True(validator.ValidateAll(new Dictionary<string, string> { { "username", " rider@example.com " }, { "password", "secret" } }));
            Assert.Null(validator.GetErrorMessage("username"));

            Assert.False(validator.ValidateAll(new Dictionary<string, string> { { "username", "" }, { "password", "" } }));
            Assert.Equal(I18n.Other.Get("signupEmailOnlyFieldError"), validator.GetErrorMessage("username"));
            Assert.Equal(I18n.Other.Get("loginInvalidEmailOrPasswordError"), validator.GetErrorMessage("password"));

            // An address without @ fails, and the username is still checked when the form has no
            // password key.
            Assert.False(validator.ValidateAll(new Dictionary<string, string> { { "username", "rider.example.com" } }));
            Assert.Equal(I18n.Other.Get("signupEmailOnlyFieldError"), validator.GetErrorMessage("username"));
        }
    }
}
