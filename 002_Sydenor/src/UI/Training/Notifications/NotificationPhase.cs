/*
 * Fixed position and size that a notification's content animates toward in one show or hide step.
 */
using Caliburn.Micro;
 using UnityEngine;

using PeldaRia.UI;

 namespace  Sydenor.UI.Training.Notifications
{
    public class NotificationPhase
    {
        public readonly Vector2 Position;
        public readonly Vector2 Size;

        public NotificationPhase(Vector2 position, Vector2 size)
        {
            Position = position;
            Size = size;
        }
    }
}
