using System;
using System.Threading.Tasks;
using PeldaRia.Utils.Threading;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Customization;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training
{
    /// <summary>
    /// The "finished" pop-up of the ride screens: shown by Start, it runs the finished action once
    /// the rider taps it or after DisplaySeconds, whichever comes first.
    /// </summary>
    public class FinishedPopUp : UitkTemplateScript, ITrainingScreenWidget
    {
        private const float DisplaySeconds = 5f;

        private Func<Task> finishedAction;
        private float finishAt = float.MaxValue;

        public FinishedPopUp(VisualElement root) : base(root)
        {
            root.Clicked(Finish);
            RegisterUpdateFunc(SparseUpdate, TimeSpan.FromMilliseconds(250));
        }

        public void Start(Func<Task> action)
        {
            finishedAction = action;
            finishAt = UnityEngine.Time.time + DisplaySeconds;
            SetDisplay(true);
        }

        private void SparseUpdate()
        {
            if (UnityEngine.Time.time >= finishAt)
            {
                Finish();
            }
        }

        private void Finish()
        {
            finishAt = float.MaxValue;
            var action = finishedAction;
            finishedAction = null;
            if (action != null)
            {
                action().AsyncCall();
            }
        }
    }
}
