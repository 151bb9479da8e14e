/*
 * Builds a two-column selector: a left list of trainer features and a right list of values for the
 * selected feature, each under a black header, with back and continue buttons placed inside the
 * features list and a waiting indicator over it. Awake attaches the controller component, and
 * CreateScreen then hands it the trainer helper. Selection events from both lists go to the
 * controller, which calls back SetProgress, SetSelectedFeature, SetSelectedTrainerName and
 * FeaturesSelected to update the view. The directional navigation graph is rebuilt from scratch
 * whenever either list's visible rows change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Device.ClassicTrainers;
using Sydenor.Backend.Device.Trainers;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using UnityEngine;

namespace Sydenor.UI.Device.ClassicTrainers
{
    public class SelectTrainerFeaturesScreen : BaseScreen
    {
        private DevicesTitleView titleView;

        private UIView featuresListHeader;
        private UILabel featuresListHeaderLabel;
        private UIView levelsListHeader;
        private UILabel levelsListHeaderLabel;
        private UIButton backButton;
        private UIButton continueButton;
        /// <summary>
        /// 393 on mobile and 543 elsewhere; computed once when the type is first used and shared by
        /// both lists.
        /// </summary>
        private static readonly int listViewHeight = global::PeldaRia.UI.Util.Platform.IsMobile ? 393 : 543;
        private UIWaitingIndicatorView waitingIndicator;
        public SelectTrainerFeaturesScreenController Controller { get; private set; }
        public UIListView FeaturesListView { get; private set; }
        
        public UIListView LevelsListView { get; private set; }

        private UINavigation navigation;
        
        /// <summary>
        /// Controller is assigned in Awake, so the SetTrainer call here relies on Awake having
        /// already run on the new screen.
        /// </summary>
        public static SelectTrainerFeaturesScreen CreateScreen(ClassicTrainerHelper trainerHelper)
        {
            var screen = CreateScreen<SelectTrainerFeaturesScreen, SelectTrainerFeaturesScreen, SelectTrainerFeaturesScreen, SelectTrainerFeaturesScreen>();
            screen.Controller.SetTrainer(trainerHelper);
            return screen;
        }
        
        protected override void Awake()
        {
            base.Awake();
            // Listeners wired in Initialize point at Controller methods, so the controller must
            // exist before Initialize runs.
            Controller = this.AddComponent<SelectTrainerFeaturesScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            CreateBackgroundImage();

            CloseOnEscape = true;

            titleView = UIRect.Create<DevicesTitleView>(transform, "titleView");
            titleView.CloseButtonAction = Close;

            featuresListHeader = UIRect.Create<UIView>(transform, "featuresListHeader");
            // The headers are as wide as the lists (447), so each header sits flush on top of its
            // list; each of the four views rounds a single, different corner.
            featuresListHeader.Size = new Vector2(447, 73);
            featuresListHeader.BackgroundColor = Colors.Black;
            featuresListHeader.CornerRadius = new Vector4(16, 0, 0, 0);
            
            featuresListHeaderLabel = LabelFactory.Create(featuresListHeader.transform, 25, FontTypeFace.Proportional);
            featuresListHeaderLabel.name = "featuresListHeaderLabel";
            featuresListHeaderLabel.Color = Colors.White;
            featuresListHeaderLabel.Text = I18n.Settings.Get("classicTrainersSetupTrainer", true);

            FeaturesListView = UIRect.Create<UIListView>(transform, "FeaturesListView");
            FeaturesListView.Size = new Vector2(447, listViewHeight);
            FeaturesListView.CornerRadius = new Vector4(0, 0, 0, 16);
            FeaturesListView.BackgroundColor = Colors.White25;
            // Starts empty of real content; the controller assigns its Data once trainers have
            // loaded.
            FeaturesListView.DataSource = new FeaturesListViewDataSource();
            // Choosing a feature row makes the controller refill the values list for that feature.
            FeaturesListView.OnItemSelected.AddListener(Controller.FeatureSelectionChanged);
            // Only visible rows get navigation nodes, so the graph must be rebuilt whenever
            // scrolling or a reload changes which rows are shown.
            FeaturesListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);
            FeaturesListView.SetScrollbarThickness( 6f);
            ScrollViewFactory.SetStyle(FeaturesListView);
            
            levelsListHeader = UIRect.Create<UIView>(transform, "levelsListHeader");
            levelsListHeader.Size = new Vector2(447, 73);
            levelsListHeader.BackgroundColor = Colors.Black;
            levelsListHeader.CornerRadius = new Vector4(0, 16, 0, 0);
            
            levelsListHeaderLabel = LabelFactory.Create(levelsListHeader.transform, 25, FontTypeFace.Proportional);
            levelsListHeaderLabel.name = "levelsListHeaderLabel";
            levelsListHeaderLabel.Color = Colors.White;
            levelsListHeaderLabel.Text = I18n.Settings.Get("classicTrainersResistanceLevel", true);
            
            LevelsListView = UIRect.Create<UIListView>(transform, "LevelsListView");
            LevelsListView.Size = new Vector2(447, listViewHeight);
            LevelsListView.CornerRadius = new Vector4(0, 0, 16, 0);
            LevelsListView.BackgroundColor = Colors.White25;
            LevelsListView.DataSource = new LevelsListViewDataSource();
            LevelsListView.OnItemSelected.AddListener(Controller.FeatureValueSelectionChanged);
            LevelsListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);
            LevelsListView.SetScrollbarThickness( 6f);
            ScrollViewFactory.SetStyle(LevelsListView);

            // Both buttons are children of the features list, so their layout below is relative to
            // that list rather than to the screen.
            backButton = ButtonFactory.CreateOrange(FeaturesListView.transform, I18n.General.Get("backButton", true).ToUpper());
            backButton.name = "backButton";
            backButton.OnClick.AddListener(Controller.NavigateBack);

            continueButton = ButtonFactory.CreateGreen(FeaturesListView.transform, I18n.General.Get("continueButton", true).ToUpper());
            continueButton.name = "continueButton";
            continueButton.OnClick.AddListener(Controller.Continue);
            // Stays disabled until the controller calls FeaturesSelected; nothing in this screen
            // disables it again.
            continueButton.Interactable = false;
            
            waitingIndicator = UIRect.Create<UIWaitingIndicatorView>("waitingIndicator");
            waitingIndicator.SetTarget(FeaturesListView);

            navigation = this.AddComponent<UINavigation>();
            
            // Builds the first graph, with nodes for whatever rows the lists show at this point.
            UpdateNavigation();
        }

        public void SetProgress(bool show)
        {
            if (show)
            {
                waitingIndicator.Show();
            }
            else
            {
                waitingIndicator.Hide();
            }
        }

        public void SetSelectedFeature(string featureName)
        {
            // Replaces the levels header text, which starts as the resistance-level caption, with
            // the name of the chosen feature.
            levelsListHeaderLabel.Text = featureName;
        }
        
        public void SetSelectedTrainerName(string trainerName) 
        {
            titleView.SetTitle(trainerName);
        }
        
        public void FeaturesSelected()
        {
            continueButton.Interactable = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The features column and the levels column use the same arguments except the third (1
            // versus 0); each list is offset down by the title height plus its header height so it
            // starts right under its header.
            featuresListHeader.Layout(0.5f, 0f, 1f, 0f, 0f, titleView.GetHeight(), 0f, 0f);
            // The label takes the header's full size so the centred layout centres its text inside
            // the header.
            featuresListHeaderLabel.Size = featuresListHeader.Size;
            featuresListHeaderLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0f, 0f, 0f, 0f);
            FeaturesListView.Layout(0.5f, 0f, 1f, 0f, 0f, titleView.GetHeight() + featuresListHeader.Height, 0f, 0f);

            levelsListHeader.Layout(0.5f, 0f, 0f, 0f, 0f, titleView.GetHeight(), 0f, 0f);
            levelsListHeaderLabel.Size = levelsListHeader.Size;
            levelsListHeaderLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0f, 0f, 0f, 0f);
            LevelsListView.Layout(0.5f, 0f, 0f, 0f, 0f, titleView.GetHeight() + levelsListHeader.Height, 0f, 0f);

            // Placed in the bottom corners of the features list with 24-unit insets, back on the
            // left and continue on the right.
            backButton.Layout(0f, 1f, 0f, 1f, 24, 0, 0, 24);
            continueButton.Layout(1f, 1f, 1f, 1f, 0, 0, 24, 24);
        }
        
        /// <summary>
        /// Links the title close button, back, continue and every visible row of both lists.
        /// Feature rows chain up and down, the first going up to the close button and the last down
        /// to continue; every feature row goes right to the first value row. Value rows chain the
        /// same way, have no down link after the last, go left to the first feature row and right
        /// to the close button. Example: with features F0, F1, pressing down on F1 reaches
        /// continue, and up on F0 reaches the close button.
        /// </summary>
        private void UpdateNavigation()
        {
            // While the navigation component is disabled the graph is left as it is.
            if (!navigation.enabled)
            {
                return;
            }

            navigation.Clear();
            var back = navigation.Add(titleView.CloseButton.ButtonComponent);
            var botoBack = navigation.Add(backButton.ButtonComponent);
            var botoContinue = navigation.Add(continueButton.ButtonComponent);

            var featureNodes = new List<Node>();
            // Rows are ordered by their keys so the up/down chain follows list order regardless of
            // the dictionary's enumeration order.
            foreach (var item in FeaturesListView.VisibleItems.OrderBy(pair => pair.Key).Select(pair => pair.Value))
            {
                var node = navigation.Add(item.SelectableComponent);
                featureNodes.Add(node);
            }

            var levelNodes = new List<Node>();
            foreach (var item in LevelsListView.VisibleItems.OrderBy(pair => pair.Key).Select(pair => pair.Value))
            {
                var node = navigation.Add(item.SelectableComponent);
                levelNodes.Add(node);
            }

            // Null when that list has no visible rows, and that null is what gets linked in the
            // directions below.
            var firstFeatureNode = featureNodes.FirstOrDefault();
            var firstLevelNode = levelNodes.FirstOrDefault();

            back.Down(firstFeatureNode);

            for (var i = 0; i < featureNodes.Count; i++)
            {
                var n = i > 0 ? featureNodes[i - 1] : back;
                var s = i < featureNodes.Count - 1 ? featureNodes[i + 1] : botoContinue;
                var e = firstLevelNode;
                featureNodes[i].Up(n).Down(s).Right(e);
            }

            for (var i = 0; i < levelNodes.Count; i++)
            {
                var n = i > 0 ? levelNodes[i - 1] : back;
                // The last value row gets no down neighbour.
                var s = i < levelNodes.Count - 1 ? levelNodes[i + 1] : null;
                var w = firstFeatureNode;
                var e = back;
                levelNodes[i].Up(n).Down(s).Left(w).Right(e);
            }

            botoContinue.Up(firstFeatureNode).Left(botoBack).Right(firstLevelNode).Down(back);
            botoBack.Up(firstFeatureNode).Right(botoContinue).Down(back);

            // Focus starts on the title close button.
            navigation.Default = back;

            navigation.UpdateTopology();
        }
    }
}
