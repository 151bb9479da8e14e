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
    /// Sent when the language is picked before login, where no user profile takes the change. It is no
    /// SelectedLanguageChangedMessage: that one makes UIController open the dashboard, which needs a user.
    /// </summary>
    public class BasicSelectedLanguageChangedMessage
    {
        public string Lang { get; }

        public BasicSelectedLanguageChangedMessage(string lang)
        {
            Lang = lang;
        }
    }
}
