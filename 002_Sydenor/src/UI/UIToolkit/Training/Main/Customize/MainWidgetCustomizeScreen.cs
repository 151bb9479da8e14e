using System;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Training.Customization;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Training.Customization;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.Main.Customize
{
    public class MainWidgetCustomizeScreen : UitkScreen, IScaling<DashboardScaling>
    {
        /// <summary>
        /// Number of mini-indicator slots: the preview takes half from each of its two rows, and
        /// the table has one more line for the main indicator.
        /// </summary>
        const int MiniIndicatorsCount = 6;

        [SerializeField] MainWidgetIndicators indicators;

        IRideScreenCustomizationManager customizationManager;
        VisualElement widgetPreview;
        Label mainValueLabel;
        VisualElement mainValueIcon;
        Label mainValueAvgHeader;
        Label mainValueAvgLabel;
        MiniIndicator[] miniIndicators;
        VisualElement table;
        Button finishButton;
        /// <summary>
        /// Index 0 is the main indicator line; indices 1 to 6 correspond to miniIndicators 0 to 5.
        /// </summary>
        IndicatorLine[] indicatorLines = new IndicatorLine[MiniIndicatorsCount + 1];
        Button resetButton;
        RideScreenVariant rideScreenVariant;
        /// <summary>
        /// Callback run after every stored change, once the screen has reloaded.
        /// </summary>
        Action onChanged;

        public override string AnalyticName => "main-widget-customization";

        public void Init(RideScreenVariant RideScreenVariant, Action onChanged)
        {
            rideScreenVariant = RideScreenVariant;
            this.onChanged = onChanged;
            ReloadIndicators();
        }

        protected override void Awake()
        {
            base.Awake();

            customizationManager = IoC.Get<IRideScreenCustomizationManager>();
        }

        protected override void LoadViews()
        {
            base.LoadViews();

            // Preview
            widgetPreview = root.AssertQ("WidgetPreview");

            var topLineContent = widgetPreview.AssertQ("TopLineContent");
            mainValueLabel = topLineContent.AssertQ<Label>("PowerLabel");
            mainValueIcon = topLineContent.AssertQ("Icon");
            mainValueAvgHeader = topLineContent.AssertQ("AdditionalValue").AssertQ<Label>("Label");
            mainValueAvgLabel = topLineContent.AssertQ("AdditionalValue").AssertQ<Label>("Value");

            // Mini indicators
            var customizationContainer = root.AssertQ("Customizables");
            var firstLine = customizationContainer.AssertQ("FirstLine");
            var secondLine = customizationContainer.AssertQ("SecondLine");
            // Slots 0 to 2 come from the first row and slots 3 to 5 from the second. A row with
            // fewer children leaves the array shorter than six, which breaks ReloadIndicators'
            // indexing.
            miniIndicators = firstLine.Children().Take(MiniIndicatorsCount / 2)
                .Concat(secondLine.Children().Take(MiniIndicatorsCount / 2))
                .Select(x => new MiniIndicator(x))
                .ToArray();
            miniIndicators
                .Select((x, i) => (x, i))
                .ForEach(x => x.x.SetOrder(x.i + 1));

            // Indicators management lines
            table = root.AssertQ("Table");
            for (int i = 0; i < MiniIndicatorsCount + 1; i++)
            {
                indicatorLines[i] = new IndicatorLine(table.AssertQ($"Line{i + 1}"), i);
            }

            // Buttons
            var buttons = root.AssertQ("SaveButtons");
            finishButton = buttons.AssertQ<Button>("FinishButton");
            resetButton = buttons.AssertQ<Button>("ResetButton");

            finishButton.Clicked(Finish);
            resetButton.Clicked(ResetChanges);
        }

        private void ReloadIndicators()
        {
            // Update preview
            TrainingStatsMainIndicatorType trainingMainIndicator = customizationManager.GetMainWidget(rideScreenVariant).MainIndicatorType;
            // Only mock values are shown, since this is a preview and not a live ride.
            mainValueLabel.text = MainWidgetIndicators.GetMainIndicatorMockValue(trainingMainIndicator, UnitSystem);
            mainValueLabel.style.fontSize = MainWidget.GetMainIndicatorFontSize(trainingMainIndicator);
            mainValueAvgLabel.text = MainWidgetIndicators.GetMainIndicatorAvgMockValue(trainingMainIndicator, UnitSystem);
            // Only the average header's visibility depends on the indicator; the average value
            // text is set either way.
            mainValueAvgHeader.SetDisplay(trainingMainIndicator.HasAvgValue());
            mainValueIcon.style.backgroundImage = Resources.Load<Texture2D>(trainingMainIndicator.GetIconPath());
            // Indicators with colored icons are tinted yellow. Any other icon gets white, which
            // leaves the texture unchanged.
            mainValueIcon.style.unityBackgroundImageTintColor = trainingMainIndicator.HasColoredIcon() ? Colors.Design3.NonContextual.JonquilYellow.Default : Color.white;

            // The main line always has a value, so it offers only an edit action and never add or
            // remove.
            indicatorLines[0].Set(MainWidgetIndicators.GetMainIndicatorName(trainingMainIndicator), null, ChangeMainLine, null);

            var miniIndicatorTypes = GetMiniIndicatorFixedCount();

            for (int i = 0; i < MiniIndicatorsCount; i++)
            {
                // A per-iteration copy is needed because the for-loop variable is shared by all
                // iterations. Without it, every lambda would see the final value 6 and index past
                // the slots.
                int miniIndicatorIndex = i;
                TrainingStatsIndicatorType type = miniIndicatorTypes[i];

                miniIndicators[i].SetIndicator(type, this.indicators);
                // Stored lists never contain None, so padding puts all empty slots at the end, and
                // only the first of them gets an add action. Example: stored [A, B] pads to [A, B,
                // None, None, None, None]; slot 2 is first-empty, and slot 3 is not because slot 2
                // before it is None.
                bool isFirstEmpty = type == TrainingStatsIndicatorType.None
                    && (i == 0 || miniIndicatorTypes[i - 1] != TrainingStatsIndicatorType.None);

                // Empty slots get an empty name, which hides the label. Only filled slots get edit
                // and remove actions.
                indicatorLines[i + 1].Set(
                    type == TrainingStatsIndicatorType.None ? string.Empty : MainWidgetIndicators.GetIndicatorName(type),
                    isFirstEmpty ? () => ReplaceIndicator(miniIndicatorIndex) : null,
                    type == TrainingStatsIndicatorType.None ? null : () => ReplaceIndicator(miniIndicatorIndex, type),
                    type == TrainingStatsIndicatorType.None ? null : () => RemoveIndicator(miniIndicatorIndex)
                    );
            }
            ReScan();
        }

        private void ReplaceIndicator(int index, TrainingStatsIndicatorType currentType = TrainingStatsIndicatorType.None)
        {
            var screen = UitkScreensManager.Instance.InstantiateScreen<MainWidgetTweakIndicatorScreen>();
            // The list is re-read when the selection arrives, so it reflects the stored state at
            // that moment. Writing into the chosen index and dropping None compacts the list.
            // Picking for the first empty slot appends, and replacing keeps the position.
            screen.OnChanged += selected =>
            {
                var trainingIndicators = GetMiniIndicatorFixedCount();
                trainingIndicators[index] = selected;
                var trimmed = trainingIndicators.Where(x => x != TrainingStatsIndicatorType.None).ToList();
                customizationManager.SetMainWidget(rideScreenVariant, x => x.SelectedIndicators = trimmed);

                ReloadIndicators();
                onChanged?.Invoke();
            };
            screen.Init(indicators, currentType, false);

            Screens.Push(screen);
        }

        /// <summary>
        /// Removing compacts the list, so later indicators move up. Example: [A, B, C] with index 1
        /// removed becomes [A, None, C] and is stored as [A, C].
        /// </summary>
        private void RemoveIndicator(int index)
        {
            var trainingIndicators = GetMiniIndicatorFixedCount();
            trainingIndicators[index] = TrainingStatsIndicatorType.None;
            var trimmed = trainingIndicators.Where(x => x != TrainingStatsIndicatorType.None).ToList();
            customizationManager.SetMainWidget(rideScreenVariant, x => x.SelectedIndicators = trimmed);
            ReloadIndicators();
            onChanged?.Invoke();
        }

        private void ChangeMainLine()
        {
            var screen = UitkScreensManager.Instance.InstantiateScreen<MainWidgetTweakValuesScreen>();
            var widgetSettings = customizationManager.GetMainWidget(rideScreenVariant);
            screen.Init(widgetSettings.MainIndicatorType);
            screen.OnSelected += type =>
            {
                customizationManager.SetMainWidget(rideScreenVariant, x => x.MainIndicatorType = type);
                ReloadIndicators();
                onChanged?.Invoke();
            };
            Screens.Push(screen);
        }

        /// <summary>
        /// Pads the stored selection with None up to six entries, so callers can index any slot. If
        /// more than six are stored, the repeat count goes negative and Enumerable.Repeat throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private TrainingStatsIndicatorType[] GetMiniIndicatorFixedCount()
        {
            var selected = customizationManager.GetMainWidget(rideScreenVariant).SelectedIndicators;
            return selected.Concat(Enumerable.Repeat(TrainingStatsIndicatorType.None, MiniIndicatorsCount - selected.Count)).ToArray();
        }

        /// <summary>
        /// Writes the variant's default indicators and main type in one update, replacing every
        /// earlier change.
        /// </summary>
        private void ResetChanges()
        {
            customizationManager.SetMainWidget(rideScreenVariant, x =>
            {
                x.SelectedIndicators = MainWidgetCustomization.GetDefaultIndicators(rideScreenVariant);
                x.MainIndicatorType = MainWidgetCustomization.GetDefaultMainType(rideScreenVariant);
            });
            ReloadIndicators();
            onChanged?.Invoke();
        }

        protected override void SetUpNavigation(UitkNavigation navigationToSet)
        {
            // Focus starts on the finish button.
            navigationToSet.Default = finishButton;

            Button[] buttons = { finishButton, resetButton };
            var lines = indicatorLines.ToList();
            var allTargets = lines.Select(x => x.Root).Concat(buttons).ToList();
            lines.ForEach(x => x.AutoNestedNavigation(navigation, allTargets, allTargets));

            // Left and right on either button can reach either button. Up can reach any table
            // line.
            buttons.ForEach(button => button
                .Navigation(navigationToSet)
                .Left(buttons.OneOf())
                .Right(buttons.OneOf())
                .Up(lines.Select(x => x.Root).ToList()));
        }

        /// <summary>
        /// Closing saves nothing, because every change was already stored when it was made.
        /// </summary>
        public override void OnEscape() => Close();

        void Finish()
        {
            Close();
        }

        class MiniIndicator : UitkTemplateScript
        {
            public MiniIndicator(VisualElement root) : base(root)
            {
            }

            public MainWidgetIndicators.Indicator Indicator { get; private set; }

            public void SetOrder(int order)
            {
                // Shows order + 1, so a caller that passes i + 1 gets labels that match the table
                // line numbers.
                Root.AssertQ("OrderIcon").AssertQ<Label>().text = $"{order + 1}";
            }

            public void SetIndicator(TrainingStatsIndicatorType type, MainWidgetIndicators indicators)
            {
                var mainBody = Root.AssertQ("BoxBody");
                // Removes the element left by the previous call, which was renamed "Content"
                // below. On the first call nothing is found, and the null-conditional skips the
                // removal.
                mainBody.Q("Content")?.RemoveFromHierarchy();
                // An empty slot keeps only the box's own children.
                if (type == TrainingStatsIndicatorType.None) return;

                Indicator = indicators.CreateIndicator(type);
                indicators.UpdateMockIndicator(Indicator, this.UnitSystem);

                mainBody.Add(Indicator.Root);
                // Moves the new content to the start of the body's children, before any existing
                // siblings.
                Indicator.Root.SendToBack();
                // The name is what lets the next SetIndicator call find this element and remove
                // it.
                Indicator.Root.name = "Content";
            }
        }

        class IndicatorLine : UitkTemplateScript
        {
            public Action OnAdd;
            public Action OnEdit;
            public Action OnRemove;


            Label label;
            Button addButton;
            Button editButton;
            Button removeButton;

            public IndicatorLine(VisualElement root, int order) : base(root)
            {
                label = root.AssertQ<Label>("IndicatorName");
                addButton = root.AssertQ<Button>("AddButton");
                editButton = root.AssertQ<Button>("EditButton");
                removeButton = root.AssertQ<Button>("RemoveButton");

                root.AssertQ("OrderIcon").AssertQ<Label>().text = $"{order + 1}";

                // The buttons call whichever actions were most recently assigned by Set, so a line
                // can be rebound without adding new click handlers.
                addButton.Clicked(() => OnAdd?.Invoke());
                editButton.Clicked(() => OnEdit?.Invoke());
                removeButton.Clicked(() => OnRemove?.Invoke());
            }

            /// <summary>
            /// A null action hides its button.
            /// </summary>
            public void Set(string name, Action add, Action edit, Action remove)
            {
                label.text = name;

                OnAdd = add;
                OnEdit = edit;
                OnRemove = remove;
                label.SetDisplay(!string.IsNullOrEmpty(name));
                // The add button appears only on a line with no name that was given an add action.
                addButton.SetDisplay(string.IsNullOrEmpty(name) && add != null);
                editButton.SetDisplay(edit != null);
                removeButton.SetDisplay(remove != null);
            }
        }
    }
}
