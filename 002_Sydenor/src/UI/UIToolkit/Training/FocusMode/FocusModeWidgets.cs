/*
 * Shows the rider's chosen main metric on the focus screen by handing all of the work to one
 * extended widget built on the same root: Init passes it the indicator type, and SetRider passes
 * it the rider.
 */
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.Training.Riders;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Customization;
using Sydenor.UI.UIToolkit.Training.Main;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.FocusMode
{
    /// <summary>
    /// The focus screen's metric panel: the main metric the rider chose for route rides, shown
    /// large with its average.
    /// </summary>
    public class FocusModeWidgets : UitkTemplateScript, ITrainingScreenWidget
    {
        private readonly FocusModeExtendedWidget extendedWidget;

        public FocusModeWidgets(VisualElement root, MainWidgetIndicators mainWidgetIndicators) : base(root)
        {
            extendedWidget = new FocusModeExtendedWidget(root);
        }

        public void Init(RouteDetail route, IRideScreenCustomizationManager customizationManager)
        {
            // Reads the main-widget choice saved for the Route variant, so the focus screen
            // follows what the rider set for route rides.
            extendedWidget.Set(customizationManager.GetMainWidget(RideScreenVariant.Route).MainIndicatorType);
        }

        public void SetRider(SydenorRider rider) => extendedWidget.SetRider(rider);
    }
}
