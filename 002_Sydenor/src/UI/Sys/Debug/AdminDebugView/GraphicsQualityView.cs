/*
 * A rounded badge that shows the graphics quality as "Q:" plus a text, with a green border while
 * rider prioritization is on. Clicks are forwarded through ButtonClicked. Its controller is added
 * in Awake and drives it.
 */
using System;
using Sydenor.UI.Common.Consts;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Sys.Debug.AdminDebugView
{
	public class GraphicsQualityView : UIView
	{
		private GraphicsQualityViewController controller;
		private UILabel label;
		private Button button;

		public Action ButtonClicked { get; set; }

		protected override void Awake()
		{
			base.Awake();

			controller = this.AddComponent<GraphicsQualityViewController>();
		}

		protected override void Initialize()
		{
			base.Initialize();

			Size = new Vector2(80, 36);
			BackgroundColor = Colors.Black50;
			// With the 36-unit height, the corner radius comes to 12.
			SetCornerRadius(Size.y / 3);

			label = Create<UILabel>(transform, "label");
			label.HorizontalAlignment = HorizontalAlignmentOptions.Center;
			label.VerticalAlignment = VerticalAlignmentOptions.Geometry;
			label.Color = Colors.White;
			label.FontSize = 25;
			label.FontSizeMin = 15;
			label.FontSizeMax = 25;
			label.Font = Fonts.GetFont((int)label.FontSize, FontTypeFace.Monospaced);
			label.EnableAutoSizing = true;
			label.EnableWordWrapping = false;
			label.OverflowMode = TextOverflowModes.Overflow;

			// The button sits on the badge itself, so the whole badge is clickable.
			button = this.AddComponent<Button>();
			button.onClick.AddListener(OnButtonClick);
		}

		public void SetLevel(string value)
		{
			label.Text = "Q:" + value;
		}

		public void SetRidersPrioritization(bool enabled)
		{
			BorderWidth = enabled ? 4 : 0;
			BorderColor = enabled ? Color.green : Color.clear;
		}

		private void OnButtonClick()
		{
			ButtonClicked?.Invoke();
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			// The label spans the width less 10 units and is centred, leaving 5 units on each
			// side; at 80 wide, the label is 70.
			label.Width = Width - 10;
			label.Height = Height;
			label.Center = Size / 2f;
		}
	}
}
