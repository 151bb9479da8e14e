/*
 * Builds the desktop About screen's directional navigation graph among close, link, mail, help,
 * update and deactivate controls. The graph is built only when navigation is enabled. Optional
 * controls are left out, and their neighbours link past them.
 */
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Title;
using PeldaRia.UI;
using UnityEngine.UI;

namespace Sydenor.UI.Menu
{
	public class AboutScreenDesktop : AboutScreenBase
	{
		protected override TitleViewBase CreateTitleView()
		{
			return UIRect.Create<TitleViewDesktop>(base.transform);
		}

		protected override void SetupNavigation()
		{
			if (navigation.enabled)
			{
				navigation.Clear();
				Node closeNode = navigation.Add(title.CloseButton.ButtonComponent);
				Node moreInfoNode = navigation.Add(moreInfoLinkLabel.GetComponent<Button>());
				Node thirdPartyNode = navigation.Add(thirdPartyLinkLabel.GetComponent<Button>());
				Node mailNode = navigation.Add(mailValueLabel.GetComponent<Button>());
				Node getHelpNode = navigation.Add(getHelpButton.GetComponent<Button>());
				// The deactivate button may not exist, in which case it gets no node.
				Node deactivateNode = ((deactivateAccountButton != null) ? navigation.Add(deactivateAccountButton.GetComponent<Button>()) : null);
				Node updateNode = null;
				if (controller.UpdateSupported)
				{
					// The update node uses the check button when that is active; otherwise it uses
					// the update button.
					updateNode = ((!checkForUpdateButton.Active) ? navigation.Add(updateButton.ButtonComponent) : navigation.Add(checkForUpdateButton.ButtonComponent));
				}
				// An update node only counts if its rect is active in the hierarchy.
				bool updateVisible = updateNode != null && updateNode.Rect.ActiveInHierarchy;
				moreInfoNode.Up(closeNode).Right(mailNode)
					.Down(thirdPartyNode);
				// Down goes to update if it is visible, else to deactivate, else to mail.
				thirdPartyNode.Up(moreInfoNode).Right(mailNode)
					.Down((!updateVisible) ? (deactivateNode ?? mailNode) : updateNode);
				updateNode?.Up(thirdPartyNode).Right(mailNode)
					.Down(deactivateNode ?? mailNode);
				deactivateNode?.Up(updateVisible ? updateNode : thirdPartyNode)
					.Down(mailNode)
					.Right(closeNode);
				// Up from mail goes to the nearest control above it that exists: deactivate, then
				// update, then third-party.
				mailNode.Up(deactivateNode ?? (updateVisible ? updateNode : thirdPartyNode)).Left(moreInfoNode)
					.Right(closeNode)
					.Down(getHelpNode);
				getHelpNode.Up(mailNode).Left(moreInfoNode).Right(closeNode)
					.Down(closeNode);
				// Close links back to more-info and up to get-help, so vertical movement wraps
				// around.
				closeNode.Down(moreInfoNode).Left(mailNode)
					.Up(getHelpNode);
				navigation.Default = closeNode;
				// Called after all links are set so the topology reflects them.
				navigation.UpdateTopology();
			}
		}
	}
}
