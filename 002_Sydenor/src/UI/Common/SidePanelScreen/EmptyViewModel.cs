/*
 * Read-only bundle of the title, description and Resources icon path that EmptyView.Set shows;
 * values come only from the constructor.
 */
namespace Sydenor.UI.Common.SidePanelScreen
{
	public class EmptyViewModel
	{
		public string Title { get; private set; }
		public string Description { get; private set; }
		public string IconPath { get; private set; }

		public EmptyViewModel(string title, string description, string iconPath)
		{
			Title = title;
			Description = description;
			IconPath = iconPath;
		}
	}
}
