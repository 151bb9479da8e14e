/*
 * A mobile variant of the About screen, using a mobile title view and smaller sizes. The header is
 * a 32-high title with the logo below it. The background columns grow to fit the taller column,
 * never dropping below MinTopFrameHeight.
 */
using Sydenor.UI.Common.Title;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Menu
{
	public class AboutScreenMobile : AboutScreenBase
	{
		private const int MinTopFrameHeight = 300;

		protected override TitleViewBase CreateTitleView()
		{
			return UIRect.Create<TitleViewMobile>(base.transform);
		}

		protected override void SetupSizes()
		{
			// Most sizes are scaled by 0.82 and rounded; for example, sp40 is 32.8, which rounds
			// to 33, and spacing is 19.68, which rounds to 20.
			halfSpacing = Mathf.RoundToInt(9.84f);
			spacing = Mathf.RoundToInt(19.68f);
			viewTitleSize = Mathf.RoundToInt(20.5f);
			regularSize = Mathf.RoundToInt(13.12f);
			largeSize = Mathf.RoundToInt(15.58f);
			sp8 = Mathf.RoundToInt(6.56f);
			sp16 = Mathf.RoundToInt(13.12f);
			sp22 = Mathf.RoundToInt(18.039999f);
			sp24 = Mathf.RoundToInt(19.68f);
			sp32 = Mathf.RoundToInt(26.24f);
			sp40 = Mathf.RoundToInt(32.8f);
			sp112 = Mathf.RoundToInt(91.84f);
			TopFramesWidth = Mathf.RoundToInt(344.4f);
			TopFramesHeight = 300;
			BottomFrameHeight = 32;
			// 344 minus 22.96 is 321.04, which rounds to 321.
			contentWidth = Mathf.RoundToInt(TopFramesWidth - 22.96f);
		}

		protected override void LayoutHeader()
		{
			title.Size = new Vector2(Width, 32f);
			title.Layout(0.5f, 0f, 0.5f, 0f);
			// The logo sits 33 below the title, centered horizontally.
			logo.Layout(0.5f, 0f, 0.5f, 0f, 0f, title.Bottom + sp40);
		}

		protected override void UpdateBackgroundColumnsHeight(int leftHeight, int rightHeight)
		{
			// For example, columns of 250 and 280 are raised to the minimum 300; adding spacing
			// twice (20 + 20) gives frames of 340.
			float columnHeight = Mathf.Max(leftHeight, rightHeight, MinTopFrameHeight);
			TopFramesHeight = Mathf.RoundToInt(columnHeight + spacing + spacing);
			mainInfoBackgroundLeft.Size = new Vector2(TopFramesWidth, TopFramesHeight);
			mainInfoBackgroundRight.Size = new Vector2(TopFramesWidth, TopFramesHeight);
		}
	}
}
