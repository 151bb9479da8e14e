/*
 * Base for altitude chart images. In Awake it creates its controller through the subclass's
 * CreateController and loads the slope gradient texture; in Initialize it assigns the chart
 * material to the raw image. Subclasses supply SetRoute, which fills the shared geometry field and
 * can sample colorGradient, so the gradient has to be loaded before a route is set.
 */
using System.Collections.Generic;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Model;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.AltitudeChart {
    public abstract class BaseAltitudeChartView : UIRawImage {
        private const string AltitudeChartMaterialPath = "Materials/AltitudeChart/AltitudeChart";
        private const string ColorGradient = "Images/AltitudeChart/SlopeGradient";

        protected Texture2D colorGradient;
        protected IReadOnlyList<RouteGeometryPointData> geometry;

        public IAltitudeChartController Controller { get; private set; }

        protected override void Awake() {
            base.Awake();
            Controller = CreateController();
            colorGradient = Resources.Load<Texture2D>(ColorGradient);
        }

        protected override void Initialize() {
            base.Initialize();

            RawImageComponent.material = GetAltitudeChartMaterial();
        }

        protected virtual Material GetAltitudeChartMaterial() {
            return Resources.Load<Material>(AltitudeChartMaterialPath);
        }

        public abstract void SetRoute(RouteDetail route, bool timeTrial = false);
        
        protected abstract IAltitudeChartController CreateController();
    }
}
