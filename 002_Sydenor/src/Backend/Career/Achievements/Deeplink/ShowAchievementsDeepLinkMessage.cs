/*
 * Deep link message for the achievements list, reading no parameters of its own.
 */
using System;
using Sydenor.Backend.Http.DeepLink.Messages;

namespace Sydenor.Backend.Career.Achievements.Deeplink;

public class ShowAchievementsDeepLinkMessage : BaseSydenorDeepLinkMessage
{
	public const string UriHostAction = "show-achievements";

	public ShowAchievementsDeepLinkMessage(Uri uri) : base(UriHostAction, uri)
	{
	}
}
