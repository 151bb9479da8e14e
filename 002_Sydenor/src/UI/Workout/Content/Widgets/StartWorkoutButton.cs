/*
 * A detail-page main button whose text is set to the translated "StartWorkoutButton" string each
 * time its content updates.
 */
using Sydenor.UI.Common.Content.ContainerViews.DetailPage.Widgets;
using Sydenor.Backend.Translation;

namespace Sydenor.UI.Workout.Content.Widgets
{
    public class StartWorkoutButton : MainDetailButton
    {
        protected override void UpdateContent()
        {
            MainButton.Text = I18n.Get("StartWorkoutButton");
        }
    }
}
