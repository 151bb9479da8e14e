/*
 * Desktop variant of the avatar setup main screen that keeps a directional navigation graph in
 * step with the screen's state. Each override calls the base method and then UpdateNavigation.
 * UpdateNavigation clears the graph and rebuilds it, checking full-screen view first, then the
 * loading indicator, then the error view, and finally the normal layout. The navigation component
 * it reads is added in Initialize.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Avatar.Model;
using Sydenor.UI.Common.Navigation;
using PeldaRia.UI;

namespace Sydenor.UI.UserProfile.AvatarSetup
{
	public class AvatarSetupMainScreenDesktop : AvatarSetupMainScreenBase
	{
		private UINavigation navigation;

		protected override void Start()
		{
			base.Start();

			UpdateNavigation();
		}

		protected override void Initialize()
		{
			base.Initialize();
			navigation = AddComponent<UINavigation>();
		}

		public override void SetFullScreenAvatarView(bool fullScreen)
		{
			base.SetFullScreenAvatarView(fullScreen);
			UpdateNavigation();
		}

		public override void Set(IEnumerable<AvatarCategoryTypeData> categoryTypes,
			IEnumerable<AvatarCategoryData> categories)
		{
			base.Set(categoryTypes, categories);
			UpdateNavigation();
		}

		public override void ShowLoadingIndicator(string message = null, Action cancelAction = null)
		{
			base.ShowLoadingIndicator(message, cancelAction);
			UpdateNavigation();
		}

		public override void HideLoadingIndicator()
		{
			base.HideLoadingIndicator();
			UpdateNavigation();
		}

		protected override void SetCurrentSetup(IEnumerable<UserAvatarPartItem> parts,
			IEnumerable<string> colorableCategories, string currentPresetName)
		{
			base.SetCurrentSetup(parts, colorableCategories, currentPresetName);
			UpdateNavigation();
		}

		private void UpdateNavigation()
		{
			// With navigation disabled, the previous graph is left as it was.
			if (!navigation.enabled)
				return;

			navigation.Clear();

			var backNode = navigation.Add(backButton.ButtonComponent);

			// The top bar links down to the back node; full-screen mode relinks it to the close
			// node.
			var topBarNode = topBar.SetNavigation(navigation, backNode);

			if (isFullScreenAvatarView)
			{
				var closeNode = navigation.Add(closeFullScreenButton.ButtonComponent);
				topBarNode = topBar.SetNavigation(navigation, closeNode);
				closeNode.Up(topBarNode);

				navigation.Deselect();
				navigation.Default = closeNode;
				navigation.UpdateTopology();
				return;
			}

			// While loading, the cancel button is the only added target and becomes the default.
			// Without a cancel button, nothing is made default.
			if (loadingIndicatorView != null)
			{
				navigation.Deselect();
				var cancelButton = loadingIndicatorView.GetCancelButton();
				if (cancelButton == null)
					return;

				var cancelNode = navigation.Add(cancelButton.ButtonComponent);
				navigation.Default = cancelNode;
				navigation.UpdateTopology();
				return;
			}

			if (ErrorView != null)
			{
				navigation.Deselect();

				var button = ErrorView.GetButton();
				if (button == null)
					return;

				var buttonNode = navigation.Add(button.ButtonComponent);
				// From the error button, up and left both lead back to the back node.
				buttonNode.Up(backNode).Left(backNode);
				navigation.Default = buttonNode;
				navigation.UpdateTopology();
				return;
			}

			var avaterViewButtonNode = navigation.Add(avatarView.FullScreenButton.ButtonComponent);
			var errorNode = ErrorView != null ? navigation.Add(ErrorView.GetButton().ButtonComponent) : null;

			var blockNodes = new List<Node>();

			foreach (var panel in sortedButtonGroups)
				foreach (var button in panel.Buttons)
					if (button.Interactable)
						blockNodes.Add(navigation.Add(button.ButtonComponent));

			// The back node moves right or down to the avatar full-screen button and up to the top
			// bar.
			backNode.Right(avaterViewButtonNode).Down(avaterViewButtonNode).Up(topBarNode);
			var leftNode = backNode;
			// Moving right from the avatar button reaches the first interactable part button, or
			// the back node when there is none.
			if (blockNodes.Count > 0)
				leftNode = blockNodes[0];
			else if (errorNode)
			{
				leftNode = errorNode;
				leftNode.Left(avaterViewButtonNode);
			}

			avaterViewButtonNode.Right(leftNode).Left(backNode).Up(backNode);

			// Buttons form a vertical chain: for A, B, C, A.Down is B, B.Up is A, and C.Down is
			// null. Left from each button returns to the avatar button.
			for (var i = 0; i < blockNodes.Count; i++)
			{
				var downNode = i + 1 < blockNodes.Count ? blockNodes[i + 1] : null;
				var upNode = i - 1 >= 0 ? blockNodes[i - 1] : null;

				blockNodes[i].Down(downNode).Up(upNode).Left(avaterViewButtonNode);
			}

			navigation.Default = backNode;
			navigation.UpdateTopology();
		}
	}
}
