/*
 * Base for components that decorate a SimpleButton on the same GameObject. Awake finds the button,
 * throws if it is missing, and subscribes LayoutChildren to the button's OnLayout. This way each
 * subclass repositions its children after every button layout.
 */
using System;
using PeldaRia.UI.Controller;
using PeldaRia.Utils;
using UnityEngine;

namespace Sydenor.UI.Common.Buttons
{
    public class SimpleButtonExtension : MonoBehaviourWithLog
    {
        public SimpleButton SimpleButton { get; private set; }

        protected virtual void Awake()
        {
            this.SimpleButton = this.GetComponent<SimpleButton>();
            if (this.SimpleButton == null)
            {
                throw new ArgumentException($"Attempted to add {GetType().Name} component on gameObject without SimpleButton!");
            }

            this.SimpleButton.OnLayout += this.LayoutChildren;
        }

        protected virtual void LayoutChildren()
        {

        }
    }
}
