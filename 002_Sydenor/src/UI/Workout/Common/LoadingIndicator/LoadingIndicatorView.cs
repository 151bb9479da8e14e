/*
 * Hosts an instance of a bike-loader prefab and scales it uniformly to fit the view. The reference
 * size is 592.5 × 279. LayoutChildren uses the smaller of the width and height scale factors, so
 * the prefab keeps its aspect ratio, and shifts it along the axis with room to spare.
 */
using Sydenor.UI.Common;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Common.LoadingIndicator {
    public class LoadingIndicatorView : UIRect {

        private const float DefaultWidth = 592.5f;
        private const float DefaultHeight = 279f;

        private Transform prefabInstance;

        protected override void Initialize() {
            base.Initialize();
            
            prefabInstance = (Instantiate(Resources.Load("AnimatedObjects/Loading Icon/BikeLoaderPrefab"), transform) as GameObject).transform;
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();
            
            
            float widthScaleFactor = Width / DefaultWidth;
            float heightScaleFactor = Height / DefaultHeight;

            // For example, a 1185 × 279 view gives factors 2 and 1. The scale becomes 1, and the
            // prefab shifts right by (2 − 1) / 2 × 592.5 = 296.25.
            if (widthScaleFactor > heightScaleFactor) {
                prefabInstance.localScale = Vector3.one * heightScaleFactor;
                prefabInstance.transform.localPosition = Vector3.right * ((widthScaleFactor - heightScaleFactor) / 2f) * DefaultWidth;
            } else {
                prefabInstance.localScale = Vector3.one * widthScaleFactor;
                prefabInstance.transform.localPosition = Vector3.down * ((heightScaleFactor - widthScaleFactor) / 2f) * DefaultHeight;
            }
        }
    }
}
