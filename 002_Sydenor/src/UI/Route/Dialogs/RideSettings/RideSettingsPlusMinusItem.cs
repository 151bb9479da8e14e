/*
 * Adds a plus button and a minus button to a settings row, wires their click actions, places them
 * at the row's right edge with the value label to their left, and links them into controller
 * navigation. The panel calls SetActions once after creating the row, and it calls GetBorderNodes
 * and Navigation when rebuilding focus.
 */
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Styles;
using UnityEngine;

namespace Sydenor.UI.Route.Dialogs.RideSettings
{
    public class RideSettingsPlusMinusItem : PanelSettingsItem
    {
        private const string PlusIconPath = "Images/Design3/RouteDetail/icon-plus";
        private const string MinusIconPath = "Images/Design3/RouteDetail/icon-minus";
        
        private SimpleButton plusButton;
        private SimpleButton minusButton;
        
        protected override void Initialize()
        {
            base.Initialize();

            plusButton = ButtonFactory.Design3.Create(transform, "plusButton", ButtonStyles.Secondary.LargeRoundIcon, icon: Resources.Load<Sprite>(PlusIconPath));
            minusButton = ButtonFactory.Design3.Create(transform, "minusButton", ButtonStyles.Secondary.LargeRoundIcon, icon: Resources.Load<Sprite>(MinusIconPath));
        }

        public void SetActions(System.Action plusAction, System.Action minusAction)
        {
            // Handlers are added, not replaced, so each call adds another pair while earlier ones
            // stay attached.
            plusButton.Action += plusAction;
            minusButton.Action += minusAction;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            // Plus sits flush right, minus sits 8 units to its left, and the value label sits 40
            // units left of minus; both buttons are centred vertically.
            plusButton.Right = Right;
            plusButton.CenterY = Height * 0.5f;

            minusButton.Right = plusButton.Left - 8;
            minusButton.CenterY = Height * 0.5f;

            valueLabel.Right = minusButton.Left - 40;
        }

        private (Node minus, Node plus) GetNodes(UINavigation navigation)
        {
            return (
                navigation.Add(minusButton.ButtonComponent), 
                navigation.Add(plusButton.ButtonComponent)
            );
        }

        public Node.NavBox GetBorderNodes(UINavigation navigation)
        {
            // Only the minus node is exposed as the border, so focus entering this row from above
            // or below lands on minus.
            return new Node.NavBox(GetNodes(navigation).minus);
        }

        public void Navigation(UINavigation navigation, Node.NavBox neighbours)
        {
            var (minus, plus) = GetNodes(navigation);
            // Minus and plus point at each other horizontally and share the row's up and down
            // neighbours.
            minus.Left(neighbours.Left).Right(plus).Up(neighbours.Top).Down(neighbours.Bottom);
            plus.Left(minus).Right(neighbours.Right).Up(neighbours.Top).Down(neighbours.Bottom);
        }
        
        public void SetPlusButtonAnalytics(string plusButtonName)
        {
            // Only the button's GameObject name changes.
            plusButton.name = plusButtonName;
        }
        
        public void SetMinusButtonAnalytics(string minusButtonName)
        {
            minusButton.name = minusButtonName;
        }
    }
}
