/*
 * Shows a custom-workout card: a prompt label, a button that opens the web portal's create-workout
 * page and, where import is supported, a button that pushes the workout import screen. Initialize
 * builds the card once. LayoutChildren sizes the background to its content, puts the buttons side
 * by side or stacks them when the row would be too narrow, and derives the view's Height from the
 * background. Navigation links whichever buttons exist into the focus-navigation graph, with
 * import to the left of create.
 */
using System;
using System.Threading.Tasks;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.Http.UrlProvider.RidersPortal;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Workout.Content.Container;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Content.ContainerViews;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.UIToolkit;
using Sydenor.UI.UIToolkit.WorkoutImport;
using PeldaRia.UI;
using UnityEngine;
using Consts = Sydenor.UI.Common.Consts;

namespace Sydenor.UI.Workout.Content
{
    public class WorkoutCreateImportContainerView : SingleDataContainerView<WorkoutUploadContainer>
    {
        private SydenorUrlProvider urlProvider = default!;
        
        private UIView background = default!;
        private UILabel label = default!;
        private SimpleButton importButton = default!;
        private SimpleButton createButton = default!;

        protected override void Awake()
        {
            base.Awake();

            urlProvider = Caliburn.Micro.IoC.Get<SydenorUrlProvider>();
        }
        
        protected override void Initialize()
        {
            base.Initialize();

            // Only an initial value; LayoutChildren replaces Height with the background's bottom
            // plus 80.
            Height = 221;
            LayoutChildrenMode = LayoutChildrenModeType.Width;

            SetTitles(I18n.Get("WorkoutsCustomWorkoutTitle"), null);

            background = UIRect.Create<UIView>(transform, "background");
            background.BackgroundColor = Consts.Colors.Design3.Background.Canvas;
            
            label = LabelFactory.Design3.Create(background.transform, "label", LabelStyles.Text24Bold, Consts.Colors.Design3.Text.Muted, I18n.Get("WorkoutsCustomWorkoutLabel"));

            // The import button exists only when import is supported; layout and navigation check
            // it for null.
            if (LoadWorkoutController.IsImportWorkoutSupported)
            {
                importButton = ButtonFactory.Design3.Create(background.transform, "importButton", ButtonStyles.Tertiary.Large,
                    I18n.Get("WorkoutsCustomWorkoutButtonImport"), Resources.Load<Sprite>("Images/Design3/MainScreen/Workout/icon-queue-plus"),
                    true, ImportWorkout);
            }
            
            createButton = ButtonFactory.Design3.Create(background.transform, "createButton", ButtonStyles.Tertiary.Large,
                I18n.Get("WorkoutsCustomWorkoutButtonCreate"), Resources.Load<Sprite>("Images/Design3/MainScreen/Workout/icon-edit"),
                true, null, CreateWorkout);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            background.Left = LeftMargin;
            background.Top = TopMargin;
            background.Width = HorizontalSpace;

            // Create is pinned 40 from the background's right edge. The other buttons and the
            // label are placed relative to it.
            createButton.Right = background.Width - 40;
            
            if (importButton != null)
            {
                // Import goes 24 to the left of create. If its left edge would fall below 350, it
                // moves under create with the same right edge. For a width of 700 and buttons 200
                // wide: create.Left is 460, import spans 236 to 436, and 236 < 350 stacks them.
                importButton.Right = createButton.Left - 24;

                if (importButton.Left < 350f)
                {
                    importButton.Right = createButton.Right;
                }
            }

            label.Left = 40;
            // The label may grow up to 64 short of the leftmost button. Without import, the
            // infinity leaves create.Left as the limit.
            float maxWidth = Mathf.Min(createButton.Left, importButton?.Left ?? float.PositiveInfinity) - 64;
            label.TrimSize(maxWidth);

            if (importButton != null)
            {
                // Equal right edges mean the stacking branch above was taken.
                if (Mathf.Approximately(importButton.Right, createButton.Right))
                {
                    // For stacked buttons, the height is 80 padding plus the larger of both
                    // buttons with a 24 gap or the label. The pair is first placed from the top,
                    // then shifted by half the spare space. With 56-high buttons and a 30-high
                    // label: height 216, create.Bottom 136, delta 40.
                    background.Height = 80 + Mathf.Max(importButton.Height + createButton.Height + 24, label.Height);
                    label.CenterY = background.Height / 2;

                    importButton.Top = 0;
                    createButton.Top = importButton.Bottom + 24;
                    
                    float delta = (background.Height - createButton.Bottom) / 2;
                    importButton.Top += delta;
                    createButton.Top += delta;
                }
                else
                {
                    // Side by side, only the taller of import and label counts, and both buttons
                    // are centered on the label.
                    background.Height = 80 + Mathf.Max(importButton.Height, label.Height);
                    label.CenterY = background.Height / 2;

                    importButton.CenterY = label.CenterY;
                    createButton.CenterY = label.CenterY;
                }
            }
            else
            {
                background.Height = 80 + Mathf.Max(createButton.Height, label.Height);
                label.CenterY = background.Height / 2;
                createButton.CenterY = label.CenterY;
            }

            // Height follows the background, which starts at TopMargin, plus 80 below it.
            Height = background.Bottom + 80;
        }

        private void ImportWorkout()
        {
            Screens.Push(UitkScreensManager.Instance.InstantiateScreen<WorkoutImportScreen>());
        }

        /// <summary>
        /// Tries the authenticated portal URL first. Any exception while getting or opening it
        /// falls back to the public URL for the same page.
        /// </summary>
        private async Task CreateWorkout()
        {
            try
            {
                var url = await urlProvider.GetAuthUrl(RidersPortalAuthUrl.WorkoutCreate);
                // Unity's equality reports a destroyed object as null, so nothing opens if the
                // view was destroyed during the await.
                if (this == null)
                {
                    return;
                }
                
                UIUtils.OpenUrl(url);
            }
            catch
            {
                UIUtils.OpenUrl(urlProvider.GetPublicUrl(RidersPortalAuthUrl.WorkoutCreate.ToPublic()));
            }
        }

        public override bool HasNodes()
        {
            return true;
        }
        public override void Navigation(UINavigation navigation, Node.NavBox surroundings)
        {
            // Import has no node when its button was not created. Create then links left to the
            // surroundings, and its right has no target.
            Node importButtonNode = importButton != null ? navigation.Add(importButton.ButtonComponent) : null;
            Node createButtonNode = navigation.Add(createButton.ButtonComponent);

            importButtonNode?.Left(surroundings.Left)
                .Right(createButtonNode)
                .Up(surroundings.Top)
                .Down(surroundings.Bottom);

            createButtonNode.Left(importButtonNode ?? surroundings.Left)
                .Right(null)
                .Up(surroundings.Top)
                .Down(surroundings.Bottom);
        }
    }
}
