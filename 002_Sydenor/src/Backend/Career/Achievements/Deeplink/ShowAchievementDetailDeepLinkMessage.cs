/*
 * Deep link message for opening a single achievement's detail view. It passes its host action to
 * the base and requires an achievement-id parameter in the URI, so a message only exists when that
 * parameter was found.
 */
using System;
using Sydenor.Backend.Http.DeepLink.Messages;

namespace Sydenor.Backend.Career.Achievements.Deeplink;

public class ShowAchievementDetailDeepLinkMessage : BaseSydenorDeepLinkMessage
{
	public const string UriHostAction = "show-achievement-detail";

	private const string AchievementIdParameterCaption = "achievement-id";

	public string AchievementId { get; }

	public ShowAchievementDetailDeepLinkMessage(Uri uri) : base(UriHostAction, uri)
	{
		// On a missing parameter the constructor throws ArgumentException naming the host, the
		// parameter and the full URI, instead of building a message without an id.
		if (!TryGetParameter(ParseParametersFromUri(uri), AchievementIdParameterCaption, out var achievementId))
			throw new ArgumentException($"Cannot process deeplink: '{uri.Host}'.Missing parameter: '{AchievementIdParameterCaption}' in the url: {uri.OriginalString}");

		AchievementId = achievementId;
	}
}
