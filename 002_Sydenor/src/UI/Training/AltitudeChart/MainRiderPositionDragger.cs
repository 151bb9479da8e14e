/*
 * Lets the user drag the main rider's pin along the chart with the mouse and reports where it was
 * dropped. On each frame, Update picks the tagged pin under the pointer when the button is pressed
 * and moves it along the profile while the button is held. On release it passes the distance to
 * the controller's position callback, then clears the drag state it shares with the chart through
 * MainRiderDragging.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Sydenor.Backend.Training.LiveSegment;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Sydenor.UI.Training.AltitudeChart
{
    public class MainRiderPositionDragger : MonoBehaviour
    {
        public const string DragableTag = "Dragable";

        public TrainingAltitudeChartView AltitudeChart { get; set; }

        private bool isDragging;
        private RectTransform draggedPin;

        private void Update()
        {
            if(AltitudeChart == null)
                return;

            if (AltitudeChart.MainRiderAtFinish)
                return;

            if (Input.GetMouseButtonDown(0))
            {
                var objectUnderMouse = GetObjectUnderMouse();
                if (objectUnderMouse != null)
                {
                    draggedPin = objectUnderMouse.GetComponent<RectTransform>();
                }
                
                // Stays false when the press hit nothing draggable, so such a click also clears
                // the chart's dragging flag.
                isDragging = draggedPin != null;
                AltitudeChart.MainRiderDragging = isDragging;
            }

            var mouseX = Input.mousePosition.x;

            if (mouseX < 0)
                mouseX = 0;

            if (mouseX > Screen.width)
                mouseX = Screen.width;

            // Maps screen x to chart x: with a 1920 wide screen and a 960 wide chart, mouse x 480
            // gives 240.
            var eventPosition = mouseX * AltitudeChart.Width / Screen.width;
            var newRiderDistance = AltitudeChart.PositionToDistance(eventPosition);

            if (isDragging)
            {
                var alt = AltitudeChart.NormalizedAltitudeFast(newRiderDistance);
                // Puts the pin on the profile line: with chart height 100, altitude 0.4 and pin
                // height 45, y is 40 - 100 + 45 = -15.
                var y = AltitudeChart.Height * alt - AltitudeChart.Height + draggedPin.sizeDelta.y;
                draggedPin.localPosition = new Vector3(mouseX * AltitudeChart.Width / Screen.width - draggedPin.sizeDelta.x / 2,(float) y , 0);
            }

            if (Input.GetMouseButtonUp(0) && draggedPin != null)
            {
                var trainingAltitudeChartController = AltitudeChart.Controller as TrainingAltitudeChartController;

                if (trainingAltitudeChartController != null)
                {
                    trainingAltitudeChartController.MainRiderPositionChangedAction?.Invoke(newRiderDistance);
                }

                isDragging = false;
                AltitudeChart.MainRiderDragging = false;
                draggedPin = null;
            }
        }
        
        /// <summary>
        /// Reused on every press so that a raycast does not allocate a new list.
        /// </summary>
        readonly List<RaycastResult> raycastResults = new List<RaycastResult>();
 
        private Transform GetObjectUnderMouse() {
            var pointerData = new PointerEventData(EventSystem.current)
            {
                position = Input.mousePosition
            };

            EventSystem.current.RaycastAll(pointerData, raycastResults);

            if (raycastResults.Count <= 0)
                return null;
            
            // RaycastResult is a struct, so when no hit carries the tag, FirstOrDefault gives the
            // default value whose gameObject is null, and the next check catches that.
            var dragableObject = raycastResults.FirstOrDefault(rr => rr.gameObject.CompareTag(DragableTag)).gameObject;
            
            if (dragableObject == null)
                return null;

            return dragableObject.transform;
        }
    }
}
