/*
 * Hides the mouse cursor after ten seconds without pointer movement and shows it again on the next
 * move. While enabled, it subscribes to the input controller's PointMove event and stamps each
 * move in UTC ticks. Update compares that stamp with the current time every frame. With no mouse
 * present, the component destroys itself.
 */
using System;
using PeldaRia.UI.Controller;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Sydenor.UI.Utils
{
    public class MouseCursorScript : MonoBehaviourWithLog
    {
        private const float TimeoutSeconds = 10;
        private bool cursorVisible = true;
        
        /// <summary>
        /// With MinValue, the timeout sum stays far below the current ticks, so the first Update
        /// hides the cursor until the mouse moves.
        /// </summary>
        private long lastMouseMovement = long.MinValue;
        private InputAction mouseMoveAction;

        protected void OnEnable()
        {
            var input = InputController.Instance;
            input.PointMove += OnMouseMoved;
        }

        private void OnMouseMoved()
        {
            lastMouseMovement = DateTime.UtcNow.Ticks;
            if (!cursorVisible)
                Cursor.visible = cursorVisible = true;
        }

        private void Update()
        {
            if (Mouse.current == null)
            {
                Destroy(this);
                return;
            }
            
            var hide = lastMouseMovement + TimeSpan.FromSeconds(TimeoutSeconds).Ticks <= DateTime.UtcNow.Ticks;
            // Acts only when the desired visibility differs from the current state, so the hide
            // message is logged once per hide.
            if (cursorVisible != !hide)
            {
                Cursor.visible = cursorVisible = !hide;
                if(hide)
                    log.Info("Hide cursor");
            }
        }

        protected void OnDisable()
        {
            var input = InputController.Instance;
            input.PointMove -= OnMouseMoved;
        }

        private void OnDestroy()
        {
            if (Mouse.current != null)
                Cursor.visible = true;
        }
    }
}
