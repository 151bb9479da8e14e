/*
 * Builds a scrollable overlay that describes the global challenge: a logo, the challenge image
 * over a blurred copy of it, a description, and a list of step entries under a title. On wake it
 * attaches its own controller. SetAddress records the address and analytics data, then starts the
 * controller's LoadData, which later calls Set with the fetched text, image URL and steps. Set
 * rebuilds the entry views, LayoutChildren stacks everything top to bottom, and InnerNavigation
 * chains the close button and entries.
 */
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Content.Screens;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Styles;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.GlobalChallenge.Content;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.ContentProvider;
using PeldaRia.Analytics;
using PeldaRia.UI;
using PeldaRia.Utils;
using UnityEngine;

namespace Sydenor.UI.GlobalChallenge.Dialogs
{
    public class GlobalChallengeDescriptionScreen : OverlayScreenWithNavigation, IAddressableScreen, IScaling<DashboardScaling>, IScaling
    {
        private const string SydenorLogoPath = "Images/sydenorLogoSmall";
        private const string MaskPath = "Images/Design3/Masks/background-mask";
        private const int Margin = 12;
    
        private UIScrollView contentScrollView;
   
        /// <summary>
        /// Static, so every instance shares one texture, loaded by the first Initialize that finds
        /// it unset.
        /// </summary>
        private static Texture2D mask;
   
        private GlobalChallengeDescriptionController Controller { get; set; }

        private UIMaskedCachedRawImageView stageBackgroundMaskedImage;

        private UIRawImage sydenorLogo;
        private UICachedRawImageView mainImage;
    
        private UILabel titleLabel;
        private UILabel descLabel;
        private UIButton closeButton;
    
        private readonly List<GlobalChallengeEntryView> entries = new List<GlobalChallengeEntryView>();
    
        /// <summary>
        /// Width shared by the labels and entries, 80% of the screen; e.g. Width 1000 gives 800.
        /// </summary>
        private float CommonWidth =>  0.8f * Width;
        
        private IViewAnalyticDataFactory viewAnalyticDataFactory;
        private IAddressableViewAnalyticsData analyticsData;
        public IScreenAddress Address { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            // The controller's own Awake looks this screen up with GetComponent, so it is added
            // here on the same GameObject.
            Controller = this.AddComponent<GlobalChallengeDescriptionController>();
            
            viewAnalyticDataFactory = IoC.Get<IViewAnalyticDataFactory>();
        }

        protected override void Initialize()
        {
            base.Initialize();
        
            if(mask is null)
            {
                mask = Resources.Load<Texture2D>(MaskPath);
            }
        
            BackgroundColor = Colors.Design3.Background.Canvas;
        
            CloseOnEscape = true;
            CloseOnClick = false;//Prevent closing the dialog by clicking on the background.
        
            contentScrollView = ScrollViewFactory.Create(transform);
            contentScrollView.name = "contentScrollView";
            contentScrollView.Horizontal = false;
            // Horizontal scrolling is off and the vertical bar's GameObject is destroyed, so no
            // scroll bar is shown.
            Destroy(contentScrollView.VerticalScrollBar.gameObject);
        
            closeButton = ButtonFactory.Design3.Create(contentScrollView.Content.transform, "closeButton", ButtonStyles.Close.LargeLight, onClick: Close, icon: Resources.Load<Sprite>("Images/Design3/MainScreen/ContentMenu/icon-close"));

            sydenorLogo = Create<UIRawImage>(contentScrollView.Content.transform, "mainImage");
            sydenorLogo.Texture = Resources.Load<Texture2D>(SydenorLogoPath);
            mainImage = Create<UICachedRawImageView>(contentScrollView.Content.transform, "mainImage");
            
            stageBackgroundMaskedImage = Create<UIMaskedCachedRawImageView>(contentScrollView.Content.transform, "stageBackgroundMaskedImage");
            stageBackgroundMaskedImage.Blurred = true;
            stageBackgroundMaskedImage.Color = Colors.Clear;
            // The image starts fully transparent and turns white only when its texture has loaded,
            // so no empty frame shows while the URL is fetched.
            stageBackgroundMaskedImage.Loaded += () =>
            {
                stageBackgroundMaskedImage.Color = Colors.White;
            };
            stageBackgroundMaskedImage.Hidden = true;

            titleLabel = LabelFactory.Design3.Create(contentScrollView.Content.transform, "titleLabel",
                LabelStyles.Text24ExtraBold, Colors.Design3.Text.Default);
            titleLabel.Alignment = TextAnchor.MiddleLeft;
            titleLabel.TextComponent.characterSpacing = 22;
            titleLabel.Text = I18n.Get("HowItWorksLabel").ToUpper();

            descLabel = LabelFactory.Design3.Create(contentScrollView.Content.transform, "descLabel",
                LabelStyles.Text32Bold, Colors.Design3.Text.Default);
            descLabel.Alignment = TextAnchor.UpperLeft;
        }

        public void SetAddress(IScreenAddress address)
        {
            var descriptionAddress = address as GlobalChallengeDescriptionScreenAddress;
            if (descriptionAddress == null)
            {
                // Only a GlobalChallengeDescriptionScreenAddress is accepted; any other type
                // throws before any state is changed.
                throw new System.ArgumentOutOfRangeException("address",
                    "For " + GetType().Name + " expected " + "GlobalChallengeDescriptionScreenAddress" + " but got " +
                    address.GetType().Name);
            }

            analyticsData = viewAnalyticDataFactory.ScreenAnalyticsData(descriptionAddress);
            
            Address = descriptionAddress;
            Controller.OnAddressChanged();
            // LoadData is async void and not awaited, so the content arrives later through Set;
            // until then only the static parts are laid out.
            Controller.LoadData();
            NeedsLayoutChildren = true;
        }

        public override IAddressableViewAnalyticsData AnalyticPath => analyticsData;
        
        public void Set(string description,string logoUrl ,List<StepEntry> steps)
        {
            descLabel.Text = description;
            mainImage.Url = logoUrl;
            stageBackgroundMaskedImage.Url = logoUrl;
            
            // Old entry views are destroyed first so that repeated loads replace the steps instead
            // of stacking them; e.g. a second load with three steps still leaves three entries.
            ClearOldEntries();

            for (var i = 0; i < steps.Count; i++)
            {
                var entry = Create<GlobalChallengeEntryView>(contentScrollView.Content.transform);
                entry.Set(steps[i].Title, steps[i].Description, steps[i].ImagePath, EntryType.Description);
                entries.Add(entry);
            }

            // The entry list changed, so the navigation chain built in InnerNavigation is flagged
            // for rebuilding along with the layout.
            NeedsUpdateNavigation = true;
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
        
            closeButton.Right = Width - 10;
            closeButton.Top = 40;
            
            contentScrollView.Position = Vector2.zero;
            contentScrollView.Size = new Vector2(Width, Height);

            sydenorLogo.Size = new Vector2(160, 23);
            sydenorLogo.CenterX = Width / 2;
            sydenorLogo.Top = 68;
            
            mainImage.SetWidthPreserveAspect(440);
            mainImage.CenterX = Width / 2;
            mainImage.Top = sydenorLogo.Bottom + Margin;
            
            stageBackgroundMaskedImage.Size = new Vector2(600, 600);
            // The 600x600 blurred copy is centred behind the main image, so it extends past it
            // horizontally, since the main image is 440 wide.
            stageBackgroundMaskedImage.Center = mainImage.Center;
                
            descLabel.TrimSize(CommonWidth);
            descLabel.CenterX = Width / 2;
            descLabel.Top = mainImage.Bottom + Margin * 7;

            titleLabel.TrimSize(CommonWidth);
            titleLabel.Top = descLabel.Bottom + 128;
            titleLabel.CenterX = Width / 2;

            for (int i = 0; i < entries.Count; i++)
            {
                // Entries share the title's left edge; the width is set before SetPrefferedHeight
                // so the height is measured at the final width.
                entries[i].Left = titleLabel.Left;
                entries[i].Width = CommonWidth;
                entries[i].SetPrefferedHeight();
                // Each entry starts 40 units below the previous entry, or below the title for the
                // first one.
                entries[i].Top = (i == 0 ? titleLabel.Bottom : entries[i - 1].Bottom) + 40;
            }
            
            // The scroll content ends 120 units (Margin 12 × 10) below the last entry, or below
            // the title when there are none; e.g. a last entry ending at 1500 gives a content
            // height of 1620.
            contentScrollView.Content.Height = entries.Count > 0
                ? entries[entries.Count - 1].Bottom + Margin * 10
                : titleLabel.Bottom + Margin * 10;
        }

        private void ClearOldEntries()
        {
            for (int i = 0; i < entries.Count; i++)
            {
                Destroy(entries[i].gameObject);
            }
            entries.Clear();
        }

        protected override void InnerNavigation(UINavigation navigation)
        {
            var node = navigation.Add(closeButton.ButtonComponent);
            // The close button is always added and is the default focus, even when there are no
            // entries.
            navigation.Default = node;
            
            if (entries.IsNullOrEmpty())
            {
                return;
            }
        
            var entriesNodes = new List<Node>();
        
            entries.ForEach(e =>
            {
                var entryNode = navigation.Add(e.GetComponent<UnityEngine.UI.Selectable>());
                entriesNodes.Add(entryNode);
            });
        
            // With three entries, close goes down to e0, e0 goes up to close and down to e1, e1
            // goes up to e0 and down to e2, and e2 goes up to e1 with no down link.
            node.Down(entriesNodes.First());
        
            for (int i = 0; i < entriesNodes.Count; i++)
            {
                entriesNodes[i].Up(i == 0 ? node : entriesNodes[i - 1]);
                entriesNodes[i].Down(i + 1 < entriesNodes.Count ? entriesNodes[i + 1] : null);
            }
        }
    }
}
