/*
 * Shows how far the challenge's shared distance has come toward its goal. A progress bar carries
 * the stage icons and the current distance, and a label to its right shows the goal distance. The
 * controller added in Awake supplies the user's unit system for both texts. The grey panel carries
 * a Selectable, so the whole block acts as one focus node that links up and down to its
 * neighbours.
 */
using System.Collections.Generic;
using System.Linq;
using PeldaRia.UI;
using Sydenor.Backend.GlobalChallenge.Content.Container;
using Sydenor.Backend.GlobalChallenge.Model;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Utils;
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Content.ContainerViews;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using static Sydenor.UI.Common.Navigation.Node;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.GlobalChallenge.Tiles.Widgets;
using UnityEngine;
using UnityEngine.UI;


namespace Sydenor.UI.GlobalChallenge.Content
{
	public class GlobalChallengeDetailProgressView : SingleDataContainerView<GlobalChallengeProgressContainer>
	{
		UIView progressBackground;
		GlobalChallengeProgressView progressView;
		UILabel goalLabel;
		GlobalChallengeDetailProgressViewController controller;
		int stagesCount;

		protected override void Awake()
		{
			base.Awake();

			controller = this.AddComponent<GlobalChallengeDetailProgressViewController>();
		}

		protected override void Initialize()
		{
			base.Initialize();

			SetTitles(I18n.Get("GlobalChallengeDetailProgressTitle"));

			progressBackground = UIRect.Create<UIView>(transform);
			progressBackground.name = "progressBackground";
			progressBackground.BackgroundColor = Colors.Design3.Background.Canvas;
			progressBackground.AddComponent<Selectable>();

			goalLabel = LabelFactory.Design3.Create(progressBackground.transform, "goalLabel", LabelStyles.Text28, Colors.Design3.Text.Subtle);

			progressView = UIRect.Create<GlobalChallengeProgressView>(progressBackground.transform);
			progressView.name = "progressView";
		}

		public void SetStages(List<GlobalChallengeStageData> stages)
		{
			progressView.SetStages(stages, GetStageIconSize, false);
		}

		/// <summary>
		/// The last stage gets a 96 by 96 icon and every earlier stage gets 64 by 64. With
		/// stagesCount 4, index 3 is the large one. The count comes from Populate, which sets it
		/// before calling SetStages.
		/// </summary>
		Vector2 GetStageIconSize(int index)
		{
			if(index + 1 == stagesCount)
				return new Vector2(96f, 96f);

			return new Vector2(64f, 64f);
		}

		protected override void Populate()
		{
			base.Populate();

			var data = ContentContainer.Data;

			stagesCount = data.Stages.Count;

			double current = data.CurrentMeters;
			// The goal is the last stage's target, so Stages must not be empty, because Last
			// throws on an empty list. The bar value is the fraction covered: 2500 of 10000 meters
			// gives 0.25.
			double target = data.Stages.Last().TargetMeters;

			SetStages(data.Stages);
			goalLabel.Text = Units.FormatDistance(target, controller.User.UnitSystem);
			progressView.Value = (float)(current / target);
			var currentDistanceText = Units.FormatDistance(current, controller.User.UnitSystem);
			progressView.SetProgressText(currentDistanceText);
			NeedsLayoutChildren = true;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			Height = 375f;

			// The panel spans the width inside both margins. It starts 70 units down, so with
			// height 226 it ends at 296 inside the fixed 375 height.
			progressBackground.Size = new Vector2(Width - 2f * LeftMargin, 226f);
			progressBackground.Left = LeftMargin;
			progressBackground.Top = 70f;

			goalLabel.TrimSize();
			progressView.SetPreferredHeight(32f);
			// The 240 reserve is the 64 left inset, the 112 gap before the goal label and a 64
			// right inset. For example, a 1000-wide panel with a 120-wide label gives a 640-wide
			// bar from 64 to 704, and the label runs from 816 to 936.
			progressView.Width = progressBackground.Width - goalLabel.Width - 240f;
			progressView.Left = 64f;
			progressView.Bottom = progressBackground.Height - 64f;

			goalLabel.Left = progressView.Right + 112f;
			goalLabel.Bottom = progressView.Bottom;

			progressView.NeedsLayoutChildren = true;
		}

		public override bool HasNodes()
		{
			return true;
		}

		public override NavBox GetBorderNodes(UINavigation navigation)
		{
			var nodes = base.GetBorderNodes(navigation);
			var progressNode = navigation.Add(progressBackground.GetComponent<Selectable>());
			// The single progress node is every border edge in all four directions, and the base
			// class's nodes are passed along with it.
			return new NavBox(progressNode, progressNode, progressNode, progressNode, null, null, null, null, nodes);
		}

		public override void Navigation(UINavigation navigation, NavBox surroundings)
		{
			var progressNode = navigation.Add(progressBackground.GetComponent<Selectable>());
			progressNode.Up(surroundings.TopRect);
			progressNode.Down(surroundings.BottomRect);
		}
	}
}
