/*
 * A detail container with a canvas-coloured panel that holds a muted label and a button. The
 * button's click runs the event-creation link opener, a component that Awake attaches to this
 * view. LayoutChildren right-aligns the button inside the panel, trims the label to the space left
 * of it and grows the panel to fit the taller of the two. The whole container is then sized from
 * the panel. Navigation exposes the button as the only node.
 */
using Sydenor.Backend.Event.Content.Container;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Content.ContainerViews;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using static Sydenor.UI.Common.Navigation.Node;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Event.Content.ControlComponents;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Event.Content
{
    public class EventCreateContainerView : SingleDataContainerView<EventCreateContainer>
    {
        private UIView background;
        
        private UILabel label;

        private SimpleButton openEventCreateLinkButton;

        private EventCreateControlComponent eventCreateControlComponent;

        protected override void Awake()
        {
            base.Awake();
            eventCreateControlComponent = this.AddComponent<EventCreateControlComponent>();
        }

        protected override void Initialize()
        {
            base.Initialize();
            
            // This starting height is replaced by the value that LayoutChildren computes.
            Height = 221;
            LayoutChildrenMode = LayoutChildrenModeType.Width;
            SetTitles(I18n.Get("EventCreateContainerTitle"));
            
            // background
            background = Create<UIView>(transform, "background");
            background.BackgroundColor = Colors.Design3.Background.Canvas;
            
            // label
            label = LabelFactory.Design3.Create(background.transform, "label", 
                LabelStyles.Text24Bold, Colors.Design3.Text.Muted, 
                I18n.Get("EventCreateContainerLabel")
            );
            
            // openEventCreateLinkButton
            openEventCreateLinkButton = ButtonFactory.Design3.Create(background.transform, "openEventCreateLinkButton", 
                ButtonStyles.Tertiary.Large, I18n.Get("EventCreateContainerLinkButton"),
                Resources.Load<Sprite>("Images/Design3/MainScreen/Workout/icon-edit"),
                true, eventCreateControlComponent.OpenCreateEventLink
            );
            openEventCreateLinkButton.Spinner();
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            // background
            background.Left = LeftMargin;
            background.Top = TopMargin;
            background.Width = HorizontalSpace;

            // label
            label.Left = 40;

            // openEventCreateLinkButton
            openEventCreateLinkButton.Right = background.Width - 40;
            
            // For example, with a panel 1000 wide and a button 200 wide, the button's left edge is
            // at 760, so the label width is 760 - 24 - 40 = 696.
            label.TrimSize(openEventCreateLinkButton.Left - 24 - label.Left);
            // The taller of the two elements gets 40 above and 40 below once both are centred. A
            // button 56 high next to a label 30 high gives a panel 136 high.
            background.Height = 80 + Mathf.Max(openEventCreateLinkButton.Height, label.Height);
            openEventCreateLinkButton.CenterY = label.CenterY = background.Height / 2f;
            
            // Adds 80 below the panel.
            Height = background.Bottom + 80;
        }

        public override bool HasNodes()
        {
            return true;
        }

        public override void Navigation(UINavigation navigation, NavBox surroundings)
        {
            // The single button node leads out to the surrounding views in all four directions.
            navigation
                .Add(openEventCreateLinkButton.ButtonComponent)
                .Left(surroundings.Left)
                .Right(surroundings.Right)
                .Up(surroundings.Top)
                .Down(surroundings.Bottom);
            
        }
    }
}
