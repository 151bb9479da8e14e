/*
 * Fills the event detail header from either a regular or an invitation header view model. The
 * constructor looks up each element once and keeps the first child of Tags as the template for
 * tags. Both container callbacks then hand their data to one Set method, which writes the texts,
 * shows or hides the author and experience and rebuilds the tag row. Invitation data reaches the
 * same code because its view model derives from EventHeaderViewModel.
 */
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Event.Content;
using Sydenor.Backend.Event.Invitation.Model;
using Sydenor.Backend.Event.Model;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Utils;
using static Sydenor.UI.Common.Consts.Colors;
using Sydenor.UI.Event.Common;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Tiles.Parts;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine;
using UnityEngine.UIElements;
using EventHeaderFormatter = Sydenor.UI.Event.Content.EventHeaderFormatter;

namespace Sydenor.UI.UIToolkit.Detail
{
	public class EventHeader : DetailContainerScript
	{
		#region Visual elements

		private readonly VisualElement tags;
		private readonly VisualTreeAsset tagAsset;
		private readonly Label title;
		private readonly Label startsIn;
		private readonly Label startDateTime;
		private readonly VisualElement author;
		private readonly RemoteImage authorInfoAvatar;
		private readonly Label authorInfoUsername;
		private readonly Label routeName;
		private readonly Label distance;
		private readonly Label elevation;
		private readonly Label registeredUsers;
		private readonly Label coins;
		private readonly Label experience;

		#endregion
		
		public EventHeader(VisualElement root, DetailPageHeaderContainer<EventHeaderViewModel> container) : this(root)
		{
			InitContainer(container);
		}
		
		public EventHeader(VisualElement root, DetailPageHeaderContainer<EventInvitationHeaderViewModel> container) : this(root)
		{
			InitContainer(container);
		}

		public EventHeader(VisualElement root) : base(root)
		{
			// Both container types are accepted, and whichever one loads calls the matching Set
			// overload.
			RegisterContainerLoaded<DetailPageHeaderContainer<EventHeaderViewModel>>(Set);
			RegisterContainerLoaded<DetailPageHeaderContainer<EventInvitationHeaderViewModel>>(Set);

			// Tags
			tags = root.AssertQ("Tags");
			// Indexes the first child defined in the layout, so Tags must contain at least one;
			// that child becomes the tag template and the layout's children are then removed.
			tagAsset = tags[0].GetTemplate();
			tags.Clear();

			// Title
			title = root.AssertQ<Label>("Title");
			
			// Top text
			var topText = root.AssertQ("TopText");
			startsIn = topText.AssertQ<Label>("StartsIn");
			startDateTime = topText.AssertQ<Label>("StartDateTime");
			
			// Author
			author = root.AssertQ("Author");
			var authorAndRoute = root.AssertQ("AuthorAndRoute");
			var authorInfo = authorAndRoute.AssertQ("AuthorInfoView");
			authorInfoAvatar = authorInfo.AssertQ<RemoteImage>("Avatar");
			authorInfoUsername = authorInfo.AssertQ<Label>("Username");
			
			// Route
			routeName = authorAndRoute.AssertQ<Label>("RouteName");
			
			// Attributes
			var attributes = root.AssertQ("Attributes");
			// Each attribute block holds its value in a Label child found by type.
			distance = attributes.AssertQ("Distance").AssertQ<Label>();
			elevation = attributes.AssertQ("Elevation").AssertQ<Label>();
			registeredUsers = attributes.AssertQ("RegisteredUsers").AssertQ<Label>();
			coins = attributes.AssertQ("Coins").AssertQ<Label>();
			experience = attributes.AssertQ("Experience").AssertQ<Label>();
		}
		
		private void Set(DetailPageHeaderContainer<EventInvitationHeaderViewModel> container)
		{
			// The invitation model passes straight to the common Set because it derives from
			// EventHeaderViewModel.
			Set(container.Data);
		}

		private void Set(DetailPageHeaderContainer<EventHeaderViewModel> container)
		{
			Set(container.Data);
		}

		private void Set(EventHeaderViewModel data)
		{
			title.text = data.Title.ToUpper();
			
			// The status text is built from the synced start time together with the event's status
			// and type.
			var syncTime = EventTimeHelper.SyncStartTimeAsync(data.StartTimeUtc);
			startsIn.text = EventTimeHelper.GetEventTimeStatusText(syncTime, data.Status, data.Type);
			startDateTime.text = data.StartTimeUtc.ToSydenorFormattedDatetime();
			
			// Authors
			if (data.CreatedBy == null || string.IsNullOrEmpty(data.CreatedBy.FirebaseUid))
			{
				// Hidden both when no creator is set and when the creator has a null or empty uid.
				author.SetDisplay(false);
			}
			else
			{
				author.SetDisplay(true);
				
				authorInfoAvatar.Url = data.CreatedBy.ProfileImageUrl;
				authorInfoUsername.text = data.CreatedBy.UserName;
			}
			
			// Attributes
			var formatter = new EventHeaderFormatter(data);
			routeName.text = formatter.RouteName.GetFormattedValue();
			distance.text = formatter.DistanceDetailed.GetFormattedValue();
			elevation.text = formatter.UpClimb.GetFormattedValue();
			registeredUsers.text = formatter.RegisteredUsers.GetFormattedValue();
			// Official events show the exact coin amount; other events use the LessOrEqual style.
			coins.text = formatter.Coins.Style(data.IsOfficial? Sydenor.UI.Common.Formatting.ApiBaseFormatters.Coins.FormatStyle.Exact : Sydenor.UI.Common.Formatting.ApiBaseFormatters.Coins.FormatStyle.LessOrEqual).GetFormattedValue();
			experience.text = formatter.Experience.GetFormattedValue();
			// The experience row is hidden through the label's parent whenever the formatter says
			// it should not show.
			experience.parent.SetDisplay(formatter.Experience.ShouldShow);
			
			// Tags
			SetTags(data);
		}
		
		private void SetTags(EventHeaderViewModel data)
		{
			// Cleared first so that each Set replaces the tags instead of appending to those from
			// the previous call.
			tags.Clear();
			
			// Tags are added in a fixed order. Trainer type and event type are always added, so
			// the row holds two to seven tags; a registered, public race with drafting for all
			// trainers, for example, gets Joined, all trainers and race.
			if (data is EventInvitationHeaderViewModel)
			{
				// Each tag clones the template anew, since a single VisualElement can have only
				// one parent.
				tags.Add(new TileTag(tagAsset.CloneTree(), I18n.Get("EventInvitationTileInvitationTag"), SolidBgColor: Design3.NonContextual.ElectricIndigo.Default, TextColor: Design3.Text.Default).Root);
			}

			if (data.IsUserRegistered)
			{
				tags.Add(new TileTag(tagAsset.CloneTree(), I18n.Get("JoinedTag"), SolidBgColor: Design3.NonContextual.Eucalyptus.Default, TextColor: Design3.Text.OnColor, IconPath: "Images/Design3/RouteDetail/icon-yes-bold", IconColor: Design3.Text.OnColor).Root);
			}

			if (data.IsOfficial)
			{
				tags.Add(new TileTag(tagAsset.CloneTree(), I18n.Get("OfficialTag"), SolidBgColor: Design3.Background.Canvas, TextColor: Design3.NonContextual.JonquilYellow.Default, IconPath:"Images/Design3/RouteDetail/icon-official").Root);
			}

			if (data.IsOnlySmartTrainers)
			{
				tags.Add(new TileTag(tagAsset.CloneTree(), I18n.Get("EventDetailHeaderSmartTrainersText"), SolidBgColor: Design3.Background.Canvas, TextColor: Design3.Text.Default, IconPath:"Images/Design3/RouteDetail/icon-smart-trainer").Root);
			}
			else
			{
				tags.Add(new TileTag(tagAsset.CloneTree(), I18n.Get("EventDetailHeaderAllTrainersText"), SolidBgColor: Design3.Background.Canvas, TextColor: Design3.Text.Default, IconPath:"Images/Design3/RouteDetail/icon-bicycle-athletic").Root);
			}

			// The no-drafting and private tags appear only when their flag is off.
			if (!data.Drafting)
			{
				tags.Add(new TileTag(tagAsset.CloneTree(), I18n.Get("EventDetailNoDraftingTag"), SolidBgColor: Design3.Background.Canvas, TextColor: Design3.Text.Default, IconPath:"Images/Design3/RouteDetail/icon-no-drafting").Root);
			}

			if (!data.IsPublic)
			{
				tags.Add(new TileTag(tagAsset.CloneTree(), I18n.Get("EventDetailHeaderPrivateTitle"), SolidBgColor: Design3.Background.Canvas, TextColor: Design3.Text.Default, IconPath:"Images/Design3/RouteDetail/icon-lock").Root);
			}
			
			// Any type other than Race is labeled a group ride.
			if (data.Type == EventType.Race)
			{
				tags.Add(new TileTag(tagAsset.CloneTree(), I18n.Get("EventTileTypeRaceTag"), SolidBgColor: Design3.Background.Canvas, TextColor: Design3.Text.Default).Root);
			}
			else
			{
				tags.Add(new TileTag(tagAsset.CloneTree(), I18n.Get("EventTileTypeGroupRideTag"), SolidBgColor: Design3.Background.Canvas, TextColor: Design3.Text.Default).Root);
			}
		}
	}
}
