/*
 * Header for the friends overview page, showing a title and a button that opens friend management.
 * The button's click is handled by a ManageFriendsButtonController attached to it. Navigation
 * places that button between the surrounding nodes so directional input can reach it.
 */
using System;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Friend.Model;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using static Sydenor.UI.Common.Navigation.Node;
using Sydenor.UI.Common.Styles;
using PeldaRia.Utils.Threading;
using UnityEngine;

namespace Sydenor.UI.Friend.Content
{
    public class FriendsHeaderView : DetailHeaderView<DetailPageHeaderContainer<FriendsHeaderViewModel>>
    {
        private SimpleButton manageButton;
        protected override void Initialize()
        {
            base.Initialize();

            this.manageButton = ButtonFactory.Design3.Create(transform, "manageButton",
                ButtonStyles.Tertiary.Large,
                I18n.Get("ManageFriendsButton"),
                Resources.Load<Sprite>("Images/Design3/Dialogs/icon-new-window"), true,
                () => {});

            this.manageButton.ButtonLayout =
                new SimpleButtonLayout(SimpleButtonLayout.LayoutType.IconRightOfText);
            
            // The empty action given to the factory is replaced here by one that starts the
            // controller's async open without awaiting it.
            var controller = this.manageButton.AddComponent<ManageFriendsButtonController>();
            this.manageButton.Action = () => controller.OpenManageFriendsAsync().AsyncCall();
        }

        protected override void Populate()
        {
            string title = this.ContentContainer.Data?.Title;
            
            // A missing or blank title from the container falls back to the localized default.
            if (string.IsNullOrWhiteSpace(title))
            {
                title = I18n.Get("FriendsOverviewScreenTitle");
            }

            SetTitle(title);
        }

        protected override float MinHeight => 96f;
        protected override float BottomMargin => 80f;

        public override bool HasNodes() => true;

        public override void Navigation(UINavigation navigation, NavBox surroundings)
        {
            base.Navigation(navigation, surroundings);

            Node manageButtonNode = navigation.Add(this.manageButton.ButtonComponent);
            // Links run both ways: top down to the button, and the bottom node back up to the
            // button, but only when a bottom node exists.
            surroundings.Top.Down(manageButtonNode);

            manageButtonNode.Down(surroundings.Bottom).Up(surroundings.Top);
            surroundings.Bottom?.Up(manageButtonNode);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            this.titleLabel.TrimSize();
            this.titleLabel.Left = 0f;
            this.titleLabel.Top = 0f;

            this.manageButton.SetPreferredSize();
            // Places the button's right edge at the horizontal space offset by the left margin,
            // and centers it vertically on the title.
            this.manageButton.Right = this.HorizontalSpace + this.LeftMargin;
            this.manageButton.CenterY = this.titleLabel.CenterY;
        }
    }
}
