namespace Sydenor.UI.Menu.Settings
{
	using Caliburn.Micro;

	using global::PeldaRia.UI;

	using Sydenor.UI.Common.Title;

	/// <summary>
	/// Settings screen, mobile flavor.
	/// </summary>
	public class SettingsScreenMobile : SettingsScreenBase
	{
		#region AppScreenBase implementation
		/// <summary>
		/// The settings view.
		/// </summary>
		protected override SettingsViewBase CreateSettingsView()
		{
			// Settings are parented to the scroll content, so they scroll.
			return UIRect.Create<SettingsViewMobile>(this.settingsScrollView.Content.transform, null);
		}
		
		/// <summary>
		/// The title view, could be null.
		/// </summary>
		protected override TitleViewBase CreateTitleView()
		{
			return UIRect.Create<TitleViewMobile>(transform, null);
		}
		#endregion // AppScreenBase implementation

		#region UIRect overrides
		/// <summary>
		/// Apply layout to self and all children.
		/// </summary>
		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			this.settingsScrollView.Width = 768f;
			// Height left after the title bar and the 50-unit bottom gap; with a screen height of
			// 1024 and a title of 100 this gives 874. A title taller than Height minus 50 makes it
			// negative.
			this.settingsScrollView.Height = Height - this.titleView.GetHeight() - 50f;
			this.settingsScrollView.Layout(
				0.5f, 0f, // pivot
				0.5f, 0f, // anchor
				0f, this.titleView.GetHeight(), // offset
				0f, 0f); // padding
			// Content keeps the scroll view's 768 width so settings rows fill it.
			this.settingsScrollView.Content.Width = this.settingsScrollView.Width;

			StartCoroutine(LayoutInNextFrame());
		}
		#endregion // UIRect overrides
	}
}
