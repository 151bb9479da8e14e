/*
 * Immutable value holding one how-it-works step: its localized title, its description and its
 * image resource path.
 */
namespace Sydenor.UI.GlobalChallenge.Dialogs
{
    public struct StepEntry
    {
        public string Title { get; }
        public string Description { get; }
        public string ImagePath { get; }

        public StepEntry(string title, string description, string imagePath)
        {
            Title = title;
            Description = description;
            ImagePath = imagePath;
        }
    }
}
