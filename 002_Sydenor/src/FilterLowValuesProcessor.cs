/*
 * Zeroes each axis of a Vector2 input whose magnitude is below 0.9 and keeps the other axis. The
 * processor is registered before the first scene loads.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Sydenor
{
    public class FilterLowValuesProcessor : InputProcessor<Vector2>
    {
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void Initialize()
        {
            InputSystem.RegisterProcessor<FilterLowValuesProcessor>();
        }

        public override Vector2 Process(Vector2 value, InputControl control)
        {
            Vector2 newValue = new Vector2();

            // For example, (0.95, 0.5) becomes (0.95, 0).
            if (Mathf.Abs(value.x) >= 0.9f)
            {
                newValue.x = value.x;
            }

            if (Mathf.Abs(value.y) >= 0.9f)
            {
                newValue.y = value.y;
            }

            return newValue;
        }
    }
}
