/*
 * Fills and lays out a global challenge detail header: a time status line with the exact time
 * beside it, a logo, the description as subtitle, an optional joined tag and a registered-users
 * attribute. Populate writes the view model into these widgets and flags a relayout.
 * LayoutMainBoxComponents then stacks them from top to bottom through a running top value.
 * Activating the subtitle sends a show-more interaction and pushes the description screen.
 */
using System;
using PeldaRia.UI;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.GlobalChallenge.Model;
using Sydenor.UI.Challenge.Common;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage;
using Sydenor.UI.Common.Factories;
using static Sydenor.UI.Common.Formatting.ApiBaseFormatters;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Sys.RemoteAnalytics;
using Caliburn.Micro;
using UnityEngine;


namespace Sydenor.UI.GlobalChallenge.Content
{
	public class GlobalChallengeDetailHeaderView : DetailHeaderView<DetailPageHeaderContainer<GlobalChallengeHeaderViewModel>>
	{
		UILabel exactTimeLabel;
		UICachedRawImageView logo;
		IUiAnalyticsManager uiAnalyticsManager;

		protected override void Initialize()
		{
			base.Initialize();

			exactTimeLabel = LabelFactory.Design3.Create(MainBox, "exactTimeLabel", LabelStyles.Text24, Colors.Design3.Text.Muted);
			logo = UIRect.Create<UICachedRawImageView>(MainBox, "logo");

			// Activating the subtitle calls ShowInfoOverlay, which needs the analytics manager
			// that Awake resolves.
			subtitleWidget.Action = ShowInfoOverlay;
		}

		protected override void Awake()
		{
			base.Awake();

			uiAnalyticsManager = IoC.Get<IUiAnalyticsManager>();
		}

		protected override void Populate()
		{
			var data = ContentContainer.Data;

			SetTopText(ChallengeTimeHelper.GetGlobalChallengeTimeStatusText(data));

			exactTimeLabel.Text = ChallengeTimeHelper.GetGlobalChallengeExactTimeText(data);

			logo.Url = data.LogoUrl;

			SetSubtitle(data.Description);

			// Tags and attributes are cleared before they are added, so a repeated Populate does
			// not stack duplicate joined tags or user counts.
			ClearTags();

			if(data.Joined)
				AddJoinedTag();

			ClearAttributes();

			AddAttribute(new RegisteredUsers(data.RegisteredUsersCount), true);

			NeedsLayoutChildren = true;
		}

		protected override float LayoutMainBoxComponents()
		{
			float top = 0f;

			LayoutTopContent(ref top);

			exactTimeLabel.TrimSize();
			// The exact time sits on the same line as topText, 16 units to its right, after
			// LayoutTopContent has placed topText.
			exactTimeLabel.Left = topText.Right + 16f;
			exactTimeLabel.Top = topText.Top;

			logo.Size = new Vector2(440f, 172f);
			logo.Left = topText.Left;
			logo.Top = topText.Bottom + 24f;

			// The running top jumps to the logo's bottom, 24 units under topText plus its fixed
			// 172 height. The subtitle and attributes then advance it, and the final value is
			// returned.
			top = logo.Bottom;

			LayoutSubtitle(ref top);
			LayoutAttributes(ref top);

			return top;
		}

		void ShowInfoOverlay()
		{
			uiAnalyticsManager.SendInteraction<GlobalChallengeDetailHeaderView>(this, "show-more", null);
			Screens.Push(new GlobalChallengeDescriptionScreenAddress());
		}
	}
}
