using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Sydenor.Backend.Translation;
using Sydenor.UI.Utils;
using Sydenor.Utils;

namespace Sydenor.UI.Login
{
    /// <summary>
    /// Checks the login form before it is sent: "username" must be an email address, "password" must
    /// not be empty. Only the first failing rule of a field is reported.
    /// </summary>
    public class LoginInputValidator : InputValidator
    {
        private static readonly Regex EmailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        public LoginInputValidator()
        {
            Cumulate = false;
            AddValidation("username", new List<Condition>
            {
                new ConditionMatch(v => v.Length > 0, I18n.Other.Get("signupEmailOnlyFieldError")),
                new ConditionMatch(v => EmailRegex.IsMatch(v), I18n.Other.Get("signupEmailOnlyFieldError")),
            });
            AddValidation("password", new List<Condition>
            {
                new ConditionMatch(v => v.Length > 0, I18n.Other.Get("loginInvalidEmailOrPasswordError")),
            });
        }

        private class ConditionMatch : Condition
        {
            private readonly Func<string, bool> predicate;

            public ConditionMatch(Func<string, bool> predicate, string message) : base(message)
            {
                this.predicate = predicate;
            }

            public override bool Validate(object value) => predicate((string)value);
        }
    }
}
