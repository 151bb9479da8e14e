namespace Sydenor.Backend.Translation
{
    public class SelectedLanguageChangedMessage
    {
        public string Lang { get; }

        public SelectedLanguageChangedMessage(string lang)
        {
            Lang = lang;
        }
    }

    /// <summary>
    /// Sent when the language is picked before login, where no user profile takes the change.
    /// </summary>
    public class BasicSelectedLanguageChangedMessage : SelectedLanguageChangedMessage
    {
        public BasicSelectedLanguageChangedMessage(string lang) : base(lang)
        {
        }
    }
}
