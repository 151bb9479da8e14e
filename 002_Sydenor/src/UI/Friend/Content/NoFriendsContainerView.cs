/*
 * Empty state shown when the user has no friends: a heading, a wrapped explanation and a button
 * that leads to friends management. The three children are stacked as one block and centered
 * vertically within a height taken from the enclosing RowContentView. The button is the view's
 * only navigation node.
 */
using Sydenor.Backend.Friend.Content.Container;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Content.ContainerViews;
using Sydenor.UI.Common.Content.Layouts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using static Sydenor.UI.Common.Navigation.Node;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using PeldaRia.Utils.Threading;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Friend.Content
{
    public class NoFriendsContainerView : SingleDataContainerView<NoFriendsContainer>
    {
        private const string RidersPortalButtonIconPath = "Images/Design3/Friend/icon-new-window";

        private UILabel titleLabel;
        private UILabel descriptionLabel;
        private SimpleButton manageButton;

        public override bool HasNodes() => true;
        
        protected override void Initialize()
        {
            base.Initialize();
            
            this.titleLabel = LabelFactory.Design3.Create(transform, "titleLabel",
                LabelStyles.Text40ExtraBold, Colors.Design3.Text.Default, I18n.Get("NoFriendsTitle"));

            this.descriptionLabel = LabelFactory.Design3.Create(transform, "descriptionLabel", 
                LabelStyles.Text24Bold, Colors.Design3.Text.Muted, I18n.Get("NoFriendsDescription"));
            // Centered alignment keeps the wrapped description lines centered under the heading.
            this.descriptionLabel.Alignment = TextAnchor.MiddleCenter;
            
            this.manageButton = ButtonFactory.Design3.Create(transform, "manageButton",
                ButtonStyles.Tertiary.XLarge,
                I18n.Get("GoToRidersPortalButton"),
                Resources.Load<Sprite>(RidersPortalButtonIconPath), true,
                null, null);
                
            this.manageButton.ButtonLayout =
                new SimpleButtonLayout(SimpleButtonLayout.LayoutType.IconRightOfText);

            // Clicks go through the same controller the friends header uses, and the async open is
            // started without awaiting it.
            var controller = this.manageButton.AddComponent<ManageFriendsButtonController>();
            this.manageButton.Action = () => controller.OpenManageFriendsAsync().AsyncCall();
        }
        
        public override void Navigation(UINavigation navigation, NavBox surroundings)
        {
            base.Navigation(navigation, surroundings);
            
            Node manageButtonNode = navigation.Add(this.manageButton.ButtonComponent);
            surroundings.Top.Down(manageButtonNode);
            // The button links up and left to the surroundings; no down or right link is set.
            manageButtonNode.Up(surroundings.Top).Left(surroundings.Left);
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Needs a RowContentView ancestor; this view takes that view's height minus 152.
            Height = GetComponentInParent<RowContentView>().Height - 152f;

            this.titleLabel.TrimSize();
            // The description wraps at a width of 840 before its height is measured.
            this.descriptionLabel.TrimSize(840f);
            
            this.manageButton.SetPreferredSize();

            // Block height includes the 16 and 32 gaps. For example, title 50, description 60 and
            // button 70 give 228, so with Height 600 the title's top is (600 - 228) / 2 = 186.
            float totalHeight = this.titleLabel.Height + 16f +
                          this.descriptionLabel.Height + 32f +
                          this.manageButton.Height;
            
            this.titleLabel.CenterX = Width / 2;
            this.titleLabel.Top = (Height - totalHeight) / 2f;

            this.descriptionLabel.CenterX = Width / 2;
            this.descriptionLabel.Top = this.titleLabel.Bottom + 16;

            this.manageButton.CenterX = Width / 2;
            this.manageButton.Top = this.descriptionLabel.Bottom + 32;
        }
    }
}
