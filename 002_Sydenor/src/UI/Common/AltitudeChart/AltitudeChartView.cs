/*
 * Turns a route into a 1024-by-1 texture assigned as the chart's Texture. Each pixel samples the
 * route at an evenly spaced distance; its color comes from the slope gradient and its alpha is the
 * normalized altitude there. SetRoute caches the length, climb and altitude extremes before
 * building the texture. The same normalized values are kept in an array for fast lookups. A small
 * right-aligned label along the bottom shows the route hash.
 */
using System;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using PeldaRia.UI;
using TMPro;
using UnityEngine;

namespace Sydenor.UI.Common.AltitudeChart {
    public class AltitudeChartView : BaseAltitudeChartView {
        private const int TextureWidth = 1024;
        private const double ShrinkThreshold = 500;

        protected UILabel routeHashLabel;
        
        protected double minAltitude;
        protected double maxAltitude;
        protected double routeClimb;
        protected double routeLength;

        private float[] normalizedAltitudes;

        protected override void Initialize() {
            base.Initialize();
            Height = 70;
            routeHashLabel = LabelFactory.Create(transform, 12, FontTypeFace.Proportional);
            routeHashLabel.name = "routeHashLabel";
            routeHashLabel.Color = Colors.White;
            routeHashLabel.Alignment = TextAnchor.MiddleRight;
            routeHashLabel.FontStyle = FontStyles.Normal;
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();
            routeHashLabel.Layout(1, 1, 1, 1, 0, 0, 5, 5);
            routeHashLabel.Height = 35;
            routeHashLabel.Bottom = Height;
        }

        public override void SetRoute(RouteDetail route, bool timeTrial = false) {
            geometry = route.Geometry;
            routeLength = route.RouteOverview.DistanceMeters;
            routeClimb = route.RouteOverview.AscendedMeters;

            minAltitude = RouteUtils.MinAltitude(this.geometry);
            maxAltitude = RouteUtils.MaxAltitude(this.geometry);

            GenerateChart();
        }

        private void GenerateChart() {
            int width = TextureWidth, height = 1;
            normalizedAltitudes = new float[width];

            Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
            texture.wrapMode = TextureWrapMode.Clamp;

            // Dividing by width - 1 puts pixel 0 at the start and pixel 1023 at the end; a 10230 m
            // route gives 10 m per pixel.
            double step = routeLength / (width - 1);

            for (int i = 0; i < width; i++) {
                var distance = i * step;
                var slope = RouteUtils.GetSlope(geometry, distance);
                // A slope of 0 maps to the gradient's middle at 0.5; slopes of 0.2 and above reach
                // 1, and -0.2 and below reach 0.
                var color = colorGradient.GetPixelBilinear(Mathf.Clamp01((float) ((slope * 5 + 1) / 2)), 0);

                float normalizedAltitude = (float) NormalizedAltitude(distance);

                color.a = normalizedAltitude;

                texture.SetPixel(i, 0, color);
                normalizedAltitudes[i] = normalizedAltitude;
            }

            texture.Apply();

            Texture = texture;
        }

        protected virtual double GetChartOffset() {
            return 0.25;
        }

        public double NormalizedAltitude(double distance) {
            if (geometry == null) {
                return 0;
            }

            double altitude = RouteUtils.GetAltitude(geometry, distance);
            double offset = GetChartOffset();
            // A floor of 500 on the range keeps small altitude differences from stretching across
            // the whole chart height.
            double range = Math.Max(maxAltitude - minAltitude, ShrinkThreshold);
            double factor = Math.Abs(range) > double.Epsilon ? (altitude - minAltitude) / range : 0;

            // The result lies between the 0.25 offset and 1. Example: min 100 and max 300 (range
            // raised to 500) give an altitude of 200 a value of 0.25 + 0.75 * 0.2 = 0.4.
            return offset + (1 - offset) * factor;
        }

        /// <summary>
        /// Reads the array filled by GenerateChart, so SetRoute must have run first; distances past
        /// either end clamp to the first or last sample.
        /// </summary>
        public float NormalizedAltitudeFast(double distance) {
            int index = (int) Mathf.Clamp(
                (float) (distance / routeLength) * (normalizedAltitudes.Length - 1),
                0f,
                normalizedAltitudes.Length - 1
            );

            // For 5000 m of a 10000 m route, 0.5 * 1023 = 511.5, which truncates to index 511.
            return normalizedAltitudes[index];
        }

        protected override IAltitudeChartController CreateController() {
            return AddComponent<AltitudeChartController>();
        }

        public void SetRouteHash(string hash) {
            if (string.IsNullOrEmpty(hash)) {
                routeHashLabel.Hidden = true;
            }
            else {
                routeHashLabel.Hidden = false;
                routeHashLabel.Text = hash;
                routeHashLabel.TrimSize(Width/3);
            }
            NeedsLayoutChildren = true;
        }
    }
}
