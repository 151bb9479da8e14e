/*
 * Shows four value/unit slots in a row, using a HorizontalLayoutGroup that centres the children
 * with 24 units of spacing. Callers fill the slots by index through SetValueUnits.
 */
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Device
{
    public class DeviceValuesView : UIView
    {
        public const int ValuesCount = 4;

        private readonly ValueView[] valueView = new ValueView[ValuesCount];

        private HorizontalLayoutGroup layout;
		
		protected override void Initialize()
		{
            base.Initialize();
            layout = AddComponent<HorizontalLayoutGroup>();


            for (int i = 0; i < ValuesCount; i++)
            {
                // The children are named valueView0 to valueView3 in slot order.
                valueView[i] = UIRect.Create<ValueView>(transform, $"{"valueView"}{i}");
            }

        }
    
		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			// The group neither sizes nor stretches the children, so each ValueView keeps its own
			// size and only its position is set.
			layout.childControlWidth = false;
			layout.childControlHeight = false;
			layout.childForceExpandHeight = false;
			layout.childForceExpandWidth = false;

			layout.spacing = 24;
			layout.childAlignment = TextAnchor.MiddleCenter;
		}

        public void SetValueUnits(int index, string value, string unit)
        {
            // The index must be between 0 and ValuesCount - 1; any other value is out of the
            // array's range.
            valueView[index].Set(value, unit);
        }

    }
}
