/*
 * Quest log list built on GoalsView, with QuestView rows, QuestLogViewModel data and a
 * QuestLogControlComponent. Each row's CTA passes the quest's deep link and id to the component.
 * Its claim button awaits the claim, then shows a coins reward dialog or an error toast. An empty
 * list passed to SetGoals shows a panel with a message and a button that navigates to the
 * dashboard home tab.
 */
using System.Collections.Generic;
using PeldaRia.UI;
using PeldaRia.Utils;
using PeldaRia.Utils.Units;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Dialog.GoalReward;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Quest.Content.ControlComponents;
using Sydenor.UI.UIToolkit.Toasts;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.QuestLog.Model;
using Sydenor.Backend.Translation;

namespace Sydenor.UI.Quest.Content
{
    public class QuestLogView : GoalsView<QuestView, QuestLogViewModel, QuestData, (AvatarPartItem, bool)>
    {
        private UIView emptyQuestLogContainer;
        private UILabel emptyQuestLogDescription;
        private UIButton emptyQuestLogButton;
        
        protected override IGoalControlComponent CreateControlComponent()
        {
            // Called from the base Awake; the component is added to this view's own game object.
            return this.AddComponent<QuestLogControlComponent>();
        }

        protected override void Initialize()
        {
            base.Initialize();
            
            emptyQuestLogContainer = UIRect.Create<UIView>(transform);
            emptyQuestLogContainer.BackgroundColor = Colors.Design3.Background.Canvas;
            
            emptyQuestLogDescription = LabelFactory.Design3.Create(emptyQuestLogContainer.transform, "emptyQuestLogDescription", 
                LabelStyles.Text24Bold, Colors.Design3.Text.Muted, I18n.Get("questLogEmptyOrNotAvailable"));
            emptyQuestLogButton = ButtonFactory.Design3.Create(emptyQuestLogContainer.transform, "emptyQuestLogContainer", 
                ButtonStyles.Secondary.Large, I18n.Get("questLogEmptyButton"), onClick: BackToHomePage);
            // Hidden until SetGoals gets an empty list; a later non-empty list hides it again.
            emptyQuestLogContainer.Active = false;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            // The panel is sized and placed on every layout pass, even while hidden: 80 narrower
            // than the view and 400 high.
            emptyQuestLogContainer.Width = Width - 80;
            emptyQuestLogContainer.Height = 400;
            emptyQuestLogContainer.CenterX = CenterX;
            // Centres the message and button as a block inside the panel. Example: height 400, a
            // 40-high label and a 60-high button give top (400 - 132) / 2 = 134, and the button
            // lands at 206.
            emptyQuestLogDescription.Top = (emptyQuestLogContainer.Height - 
                                            (emptyQuestLogDescription.Height + emptyQuestLogButton.Height + 32)) / 2;
            emptyQuestLogDescription.CenterX = emptyQuestLogContainer.CenterX;
            emptyQuestLogButton.Top = emptyQuestLogDescription.Bottom + 32;
            emptyQuestLogButton.CenterX = emptyQuestLogDescription.CenterX;
        }
        
        private void BackToHomePage()
        {
            Screens.NavigateTo(new DashboardScreenAddress(DashboardScreenTab.HomeTab));
        }

        protected override void SetGoalView(QuestView view, QuestData data)
        {
            // Each row's callbacks capture that row's data. On success the coins dialog calls
            // PublishClaimMessage.
            base.SetGoalView(view, data,
                ctaAction: () =>
                {
                    controlComponent.InvokeGoalCta(data.GetCtaDeepLink(), data.Id);
                },
                claimAction: async () =>
                {
                    var result = await controlComponent.ClaimGoal(data.Id);
                    
                    if (result)
                    {
                        GoalRewardViewFactory.ShowCoinsReward(data.Coins, controlComponent.PublishClaimMessage);
                    }
                    else
                    {
                        new Toast(I18n.Get("questLogFailedToClaimReward"), ToastStyle.Error)
                            .Show();
                    }
                });
        }

        public override void SetGoals(List<QuestData> goals)
        {
            // Returns before the base call, so rows from an earlier non-empty list stay in place
            // behind the panel.
            if (goals.IsNullOrEmpty())
            {
                emptyQuestLogContainer.Active = true; 
                NeedsLayoutChildren = true;
                return;
            }
            
            emptyQuestLogContainer.Active = false;
            base.SetGoals(goals);
        }
    }
}
