using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Common.Factories
{
    /// <summary>
    /// Hands an input field's text on only once it has stayed unchanged for the delay, so a
    /// search runs after typing stops rather than on every key.
    /// </summary>
    public class InputFieldDebouncer : MonoBehaviour
    {
        private float delaySeconds;
        private UnityAction<string> onValueChanged;
        private string pendingValue;
        private float lastChangeTime;
        private bool isPending;

        public void Initialize(float delaySeconds, UnityAction<string> onValueChanged)
        {
            this.delaySeconds = delaySeconds;
            this.onValueChanged = onValueChanged;
        }

        public void OnInputValueChanged(string value)
        {
            pendingValue = value;
            lastChangeTime = Time.unscaledTime;
            isPending = true;
        }

        private void Update()
        {
            if (!isPending || Time.unscaledTime - lastChangeTime < delaySeconds)
                return;

            isPending = false;
            onValueChanged?.Invoke(pendingValue);
        }
    }
}
