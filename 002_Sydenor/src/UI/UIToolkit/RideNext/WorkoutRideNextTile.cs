/*
 * Workout version of the ride-next tile. It fills in the name, passes the segments and duration to
 * the workout profile element, adds one tag per workout tag, and shows duration, TSS and coin
 * attributes.
 */
using Sydenor.Backend.Workout.Model;
using static Sydenor.UI.Common.Consts.Colors;
using Sydenor.UI.UIToolkit.Common.Elements.Tiles.Parts;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.Workout.Common;
using Sydenor.UI.Workout.Content;
using PeldaRia.Utils;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.RideNext
{
	public class WorkoutRideNextTile : RideNextTile
	{
		public WorkoutRideNextTile(VisualElement root, WorkoutTileViewModel data, string challengeBadgeUrl, RideNextButtonType buttonType) : base(root, challengeBadgeUrl, buttonType)
		{
			title.text = data.Name.ToUpperInvariant();
			
			var profile = root.AssertQ<WorkoutProfile>("WorkoutProfile");
			profile.SetData(data.Segments, data.Duration);
			
			// The method group resolves to the private overload that takes a tag view model. That
			// overload sets a fixed dark background and uses the tag's own colour for the text.
			data.Tags.ForEach(AddTag);
			
			var formatter = new WorkoutFormatter(data);
			AddAttribute(formatter.ApproxDuration);
			AddAttribute(formatter.Tss);
			AddAttribute(formatter.Coins);
		}
		
		private void AddTag(WorkoutTagViewModel data)
		{
			AddTag(data.Name, Design3.NonContextual.DarkInkBlue.Default, data.GetColor());
		}
	}
}
