/*
 * Shows a post-ride overlay: a heading, a route preview, a title from the attached
 * RideNextViewController and two buttons. One is a blue end-the-ride button; the other is a green
 * continue button with a 10-second timeout. A click is ignored unless the enclosing screen is on
 * top; otherwise the view destroys itself and then runs the matching action. RideNextAction
 * reaches the continue button's timed action, UserActivityChanged pauses or resumes that
 * countdown, and UpdateNavigation links the two buttons for directional input.
 */
using Sydenor.Backend.Translation;
using System;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.Events;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;

namespace Sydenor.UI.Training.Dialog.RideNext
{
    /// <summary>
    /// Dialog that appears on top of the visualization after the ride ended.
    /// </summary>
    public class RideNextView : UIView, INavigableDialog
    {
        private const int RouteViewWidth = 640;
        private const int RouteViewHeight = 360;
        
        protected RouteView routeView;
        
        public UIButton MainButton;
        public UIButton RightButton;
        private UILabel keepGoingLabel;
        private UILabel dialogTitleLabel;
        public RideNextViewController Controller { get; set; }

        public Action RightButtonClickAction { get; set; }
        public Action MainButtonClickAction { get; set; }
        
        /// <summary>
        /// Passed to the timeout button as whole seconds, here 10.
        /// </summary>
        private static readonly TimeSpan ContinueTimeout = TimeSpan.FromSeconds(10);
        
        public void Hide()
        {
            Destroy(gameObject);
        }

        protected override void Awake()
        {
            base.Awake();
            // Initialize and Set read the dialog title from this controller.
            Controller = gameObject.AddComponent<RideNextViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();
            
            BackgroundColor = Common.Consts.Colors.Black80;

            keepGoingLabel = LabelFactory.Create(transform, I18n.Training.Get("keepGoingTitle"), 46);
            keepGoingLabel.Font = Common.Consts.Fonts.WorkSansBold;
            keepGoingLabel.name = "keepGoingLabel";
            
            dialogTitleLabel = LabelFactory.Create(transform, Controller.GetDialogTitle(), 26);
            dialogTitleLabel.name = "dialogTitleLabel";

            routeView = UIRect.Create<RouteView>(transform);
            routeView.Size = new Vector2(RouteViewWidth, RouteViewHeight);
            routeView.SetCornerRadius(24f);

            MainButton = ButtonFactory.CreateBlue(transform, I18n.Training.Get("endTheRideButton"));
            MainButton.name = "MainButton";
            MainButton.OnClick.AddListener(() =>
            {
                // Clicks are dropped while another screen covers this one.
                if (!IsOnTop()) 
                    return;
                // The view is destroyed before the action runs.
                Hide();
                MainButtonClickAction?.Invoke();
            });
            MainButton.Size = new Vector2(180f, 40f);

            RightButton = ButtonFactory.CreateTimeoutButton(transform, I18n.General.Get("continueButton"), (int)ContinueTimeout.TotalSeconds, Common.Consts.Colors.Green);
            RightButton.name = "RightButton";
            RightButton.OnClick.AddListener(() =>
            {
                if (!IsOnTop()) 
                    return;
                Hide();
                RightButtonClickAction?.Invoke();
            });
            RightButton.Size = new Vector2(180f, 40f);
        }
        

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            dialogTitleLabel.TrimSize(RouteViewWidth + 136);
            
            // Centres the stack of route view, 48-unit gap, title, 24-unit gap and buttons
            // vertically, then shifts it 30 units down. For example, Height 1080, route 360, title
            // 40 and buttons 40 give (1080 - 512) / 2 + 30 = 314.
            routeView.Top = (Height - (routeView.Height + 48 + dialogTitleLabel.Height + 24 + MainButton.Height)) / 2 + 30;
            routeView.CenterX = Width / 2f;

            // The heading is centred in the space above the route view.
            keepGoingLabel.CenterY = routeView.Top / 2;
            keepGoingLabel.CenterX = Width / 2;

            dialogTitleLabel.CenterX = Width / 2;
            dialogTitleLabel.Top = routeView.Bottom + 30;

            RightButton.Top = dialogTitleLabel.Bottom + 24;
            // The buttons sit 9 units either side of the centre line, leaving an 18-unit gap.
            RightButton.Left = routeView.CenterX + 9;
            RightButton.Label.TrimSize();
            RightButton.Label.CenterX = RightButton.Width / 2;

            MainButton.Top = dialogTitleLabel.Bottom + 24;
            MainButton.Right = routeView.CenterX - 9;
        }

        public void Set(Backend.Route.Model.RouteOverview route, global::PeldaRia.Utils.Units.UnitSystem unitSystem)
        {
            routeView.Set(route, unitSystem);
            NeedsLayoutChildren = true;
            // Refreshes the title from the controller after the route changes.
            dialogTitleLabel.Text = Controller.GetDialogTitle();           
        }

        public Action RideNextAction
        {
            // Null when RightButton is missing or is not a TimeoutButton.
            get => (RightButton as TimeoutButton)?.TimedAction;
            set
            {
                if (RightButton == null)
                    return;
                ((TimeoutButton) RightButton).TimedAction = value;
            }
        }
        
        /// <summary>
        /// Inactivity pauses the continue countdown and activity resumes it; nothing happens
        /// without a TimeoutButton.
        /// </summary>
        public void UserActivityChanged(bool active)
        {
            if (RightButton == null)
                return;
            
            var timeoutButton = RightButton as TimeoutButton;
            if (timeoutButton == null)
                return;

            if (active)
                timeoutButton.Unpause();
            else
                timeoutButton.Pause();
        }

        protected bool IsOnTop()
        {
            var parentScreen = GetComponentInParent<global::PeldaRia.UI.UIScreen>();
            // With no parent screen, the view counts as on top.
            return parentScreen == null || parentScreen.IsOnTop;
        }

        public void UpdateNavigation(UINavigation navigation)
        {
            navigation.Clear();

            var mainButtonNavNode = navigation.Add(MainButton.ButtonComponent);
            var rightButtonNavNode = navigation.Add(RightButton.ButtonComponent);

            // Continue is preselected. With only two buttons, left and right on either one both
            // move to the other.
            navigation.Default = rightButtonNavNode;
            mainButtonNavNode.Left(rightButtonNavNode).Right(rightButtonNavNode);
            rightButtonNavNode.Left(mainButtonNavNode).Right(mainButtonNavNode);

            navigation.UpdateTopology();
        }
    }
}
