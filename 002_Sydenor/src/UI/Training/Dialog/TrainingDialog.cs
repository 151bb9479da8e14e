/*
 * Abstract base for training dialogs. It sets top alignment, the warm-up background colour and a
 * clear overlay. It also creates a stopwatch icon and a one-line training time label, which
 * subclasses position in their own layout. The shared value style, heading style and spacing
 * constants keep subclasses consistent, and SetTrainingTime shows the given text unchanged.
 */
using PeldaRia.UI;
using TMPro;
using UnityEngine;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;

namespace Sydenor.UI.Training.Dialog
{
	public abstract class TrainingDialog : Design3Dialog
	{
		/// <summary>
		/// x is the gap between columns and y the gap between a heading and the icon row below it,
		/// as WarmUpDialog uses them.
		/// </summary>
		protected readonly Vector2 ValueSpacing = new Vector2(64, 12);
		protected const float IconSize = 48f;
		protected const float IconTextSpacing = 16f;

		protected UILabel trainingTimeLabel;
		protected UIImage trainingTimeIcon;

		protected LabelStyle ValueStyle => LabelStyles.Text32Bold;
		protected LabelStyle HeadingStyle => LabelStyles.Text24Bold.With(fontStyle: FontStyles.UpperCase);

		public override Color? CustomOverlayColor => Sydenor.UI.Common.Consts.Colors.Clear;
		
		protected override void Initialize()
		{
			base.Initialize();

			Alignment = VerticalAlignment.Top;
			BackgroundColor = Common.Consts.Colors.Design3.WarmupDialogBackground;

			trainingTimeLabel = LabelFactory.Design3.Create(transform, "trainingTimeLabel", ValueStyle, Common.Consts.Colors.Design3.Text.Default, "00:00:00");
			// Wrapping is off so the time stays on one line.
			trainingTimeLabel.EnableWordWrapping = false;

			trainingTimeIcon = UIRect.Create<UIImage>(transform, "trainingTimeIcon");
			trainingTimeIcon.Size = new Vector2(IconSize, IconSize);
			trainingTimeIcon.Sprite = Resources.Load<Sprite>("Images/Design3/Dialogs/icon-stopwatch");
		}

		public void SetTrainingTime(string text)
		{
			trainingTimeLabel.Text = text;
		}
	}
}
