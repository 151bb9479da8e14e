/*
 * Shows an overlay for one global challenge stage: the badge over a blurred, circle-masked copy of
 * itself, the target distance or a final-stage title, a coin or XP amount, lists of avatar-part
 * and real rewards, and a more-info link. SetAddress accepts only a stage-reward address, creates
 * analytics data and passes the address to the controller. Set rebuilds the reward entries and
 * awaits avatar part lookups one at a time; the setVersion counter lets a newer Set make an older
 * one stop adding entries. LayoutChildren stacks everything in a centered column inside a scroll
 * view, and InnerNavigation links the close button, the more-info link and the reward entries into
 * one vertical chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.GlobalChallenge.Model;
using Sydenor.Backend.Translation;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.Utils;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Content.Screens;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.ScreenSystem;
using static Sydenor.UI.Common.ScreenSystem.Screens;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.GlobalChallenge.Content;
using PeldaRia.Analytics;
using PeldaRia.UI;
using PeldaRia.Utils;
using PeldaRia.Utils.Units;
using UnityEngine;
using Caliburn.Micro;


namespace Sydenor.UI.GlobalChallenge.Dialogs {

    public class GlobalChallengeStageRewardScreen : OverlayScreenWithNavigation, IAddressableScreen, IScaling<DashboardScaling>, IScaling {
        private const string MaskPath = "Images/Design3/Masks/circular-mask";
        private const int Margin = 12;

        #region Private UI properties
        private UIScrollView contentScrollView;
        private UIMaskedCachedRawImageView stageBackgroundMaskedImage;
        private UICachedRawImageView stageImage;
        private UILabel stageTargetLabel;
        private UIImageLabel coinsPerStage;
        private UIImageLabel xpPerStage;
        private UILabel virtualRewardsLabel;
        private UILabel virtualRewardsDescLabel;
        private SimpleButton moreInfo;
        private UIButton closeButton;
        private UILabel realRewardsLabel;
        private UILabel realRewardsDescLabel;
        #endregion Private UI properties

        #region Private properties

        IViewAnalyticDataFactory viewAnalyticDataFactory;
        IAddressableViewAnalyticsData analyticsData;

        /// <summary>
        /// These lists own the entry views made in Set; ClearOldEntries destroys them, and both
        /// layout and navigation walk them in order.
        /// </summary>
        List<GlobalChallengeEntryView> virtualRewardsList = new List<GlobalChallengeEntryView>();
        List<GlobalChallengeEntryView> realRewardsList = new List<GlobalChallengeEntryView>();
        GlobalChallengeStageRewardController Controller { get; set; }
        /// <summary>
        /// Each Set increments this value, and an awaiting Set compares its own copy against it to
        /// find out that a newer call took over.
        /// </summary>
        private int setVersion;
        /// <summary>
        /// Description and entry width is 80% of the screen, for example 800 on a 1000-wide screen.
        /// </summary>
        private float CommonWidth => 0.8f * Width;
        #endregion Private properties

        #region Public properties
        public IScreenAddress Address { get; private set; }
        #endregion Public properties

        #region UIElement methods

        protected override void Awake() {
            base.Awake();
            // The controller is created here because Initialize binds the more-info link to it and
            // SetAddress calls it.
            Controller = AddComponent<GlobalChallengeStageRewardController>();
            viewAnalyticDataFactory = IoC.Get<IViewAnalyticDataFactory>();
        }

        protected override void Initialize() {
            base.Initialize();
            BackgroundColor = Colors.Design3.Background.OverlayDialog;
            // Escape closes the overlay, while a click on the dimmed background does not.
            CloseOnEscape = true;
            CloseOnClick = false;

            contentScrollView = ScrollViewFactory.Create(transform);
            contentScrollView.name = "contentScrollView";
            contentScrollView.Horizontal = false;
            // Don't need v scrollbar
            Destroy(contentScrollView.VerticalScrollBar.gameObject);

            closeButton = ButtonFactory.Design3.Create(contentScrollView.Content.transform, "closeButton",
                                                       ButtonStyles.Close.LargeLight, null,
                                                       Resources.Load<Sprite>("Images/Design3/MainScreen/ContentMenu/icon-close"),
                                                       true,
                                                       () => Close());

            // Main Info
            stageBackgroundMaskedImage = UIRect.Create<UIMaskedCachedRawImageView>(contentScrollView.Content.transform, "stageBackgroundMaskedImage");
            stageBackgroundMaskedImage.Hidden = true;
            stageBackgroundMaskedImage.MaskTexture = Resources.Load<Texture2D>(MaskPath);
            stageBackgroundMaskedImage.Blurred = true;
            // Transparent until its texture loads, then white, so no empty frame shows while the
            // blurred badge downloads.
            stageBackgroundMaskedImage.Color = Colors.Clear;
            stageBackgroundMaskedImage.Loaded += () => {
                                               stageBackgroundMaskedImage.Color = Colors.White;
                                             
                                           };

            stageImage = UIRect.Create<UICachedRawImageView>(contentScrollView.Content.transform, "stageImage");
            stageImage.Hidden = true;
            stageImage.Color = Colors.Clear;
            stageImage.Loaded += () => {
                stageImage.Color = Colors.White;
                
            };

            stageTargetLabel = LabelFactory.Design3.Create(contentScrollView.Content.transform, "stageTargetLabel",
                                                           LabelStyles.Display60, Colors.Design3.Text.Default);


            coinsPerStage = ImageLabelFactory.Design3.Create(contentScrollView.Content.transform,
                                                             "coinsPerStage", LabelStyles.Text24Bold,
                                                             Resources.Load<Sprite>("Images/Design3/ValueIcons/icon-coin"),
                                                             Colors.Design3.NonContextual.JonquilYellow.Default);
            coinsPerStage.Hidden = true;
            xpPerStage = ImageLabelFactory.Design3.Create(contentScrollView.Content.transform,
                                                          "xpPerStage", LabelStyles.Text24Bold,
                                                          Resources.Load<Sprite>("Images/Design3/ValueIcons/icon-xp"),
                                                          Colors.Design3.NonContextual.Eucalyptus.Default);
            xpPerStage.Hidden = true;
            virtualRewardsLabel = LabelFactory.Design3.Create(contentScrollView.Content.transform, "virtualRewardsLabel",
                                                              LabelStyles.Text24ExtraBold, Colors.Design3.Text.Default);
            virtualRewardsLabel.Text = I18n.Get("GlobalChallengeDetailStageVirtualRewardsLabel").ToUpper();
            virtualRewardsLabel.Alignment = TextAnchor.MiddleLeft;
            // Widened letter spacing for the uppercase section heading.
            virtualRewardsLabel.TextComponent.characterSpacing = 22;
            virtualRewardsLabel.Hidden = true;
            virtualRewardsDescLabel = LabelFactory.Design3.Create(contentScrollView.Content.transform, "virtualRewardsDescLabel",
                                                                  LabelStyles.Text24Bold, Colors.Design3.Text.Muted);
            virtualRewardsDescLabel.Text = I18n.Get("GlobalChallengeVirtualRewardsDescription");
            virtualRewardsDescLabel.Alignment = TextAnchor.UpperLeft;
            virtualRewardsDescLabel.Hidden = true;
            moreInfo = ButtonFactory.Design3.Create(contentScrollView.Content.transform, "moreInfo",
                                                    ButtonStyles.TextLinkButton, I18n.Get("GlobalChallengeMoreOnSydenor").ToUpper(),
                                                    null, true, Controller.OpenMoreInfoUrl);
            LabelFactory.Design3.Style(moreInfo.Label, LabelStyles.Text24Bold);
            moreInfo.Hidden = true;
            realRewardsLabel = LabelFactory.Design3.Create(contentScrollView.Content.transform, "realRewardsLabel",
                                                              LabelStyles.Text24ExtraBold, Colors.Design3.Text.Default);
            realRewardsLabel.Text = I18n.Get("GlobalChallengeDetailStageRealRewardsLabel").ToUpper();
            realRewardsLabel.Alignment = TextAnchor.MiddleLeft;
            realRewardsLabel.TextComponent.characterSpacing = 22;
            realRewardsLabel.Hidden = true;
            realRewardsDescLabel = LabelFactory.Design3.Create(contentScrollView.Content.transform, "realRewardsDescLabel",
                                                                 LabelStyles.Text24Bold, Colors.Design3.Text.Muted);
            realRewardsDescLabel.Alignment = TextAnchor.UpperLeft;
            realRewardsDescLabel.Text = I18n.Get("GlobalChallengeRealRewardsDescription");
            realRewardsDescLabel.Hidden = true;
        }
        #endregion UIElement methods

        public void SetAddress(IScreenAddress address) {
            // A wrong address type throws ArgumentOutOfRangeException naming both types; a null
            // address also fails the pattern match and then throws a NullReferenceException when
            // the message calls address.GetType().
            if (address is not GlobalChallengeStageRewardScreenAddress a) {
                throw new ArgumentOutOfRangeException("address", "For " + GetType().Name + " expected GlobalChallengeStageRewardScreenAddress but got " + address.GetType().Name);
            }
            // Analytics data is built from the same address; AnalyticPath returns null until this
            // has run once.
            analyticsData = viewAnalyticDataFactory.ScreenAnalyticsData(a);
            Address = a;
            // The controller first hears that the address changed and then receives the address
            // itself, in that order.
            Controller.OnAddressChanged();
            Controller.Set(a);

            NeedsLayoutChildren = true;
        }

        public override IAddressableViewAnalyticsData AnalyticPath => analyticsData;


        /// <summary>
        /// The method is async void, so callers cannot await it; a null view model leaves the
        /// screen unchanged.
        /// </summary>
        public async void Set(GlobalChallengeStageViewModel data, UnitSystem unitSystem) {
            if (data == null) {
                return;
            }
            // Keeps this call's version so it can tell, after each await, whether a newer Set has
            // started.
            var version = ++setVersion;
            // Final stages show a title instead of a distance and replace both description texts;
            // regular stages restore the normal descriptions.
            if (data.IsFinalStage) {
                SetAsFinalStage();
            } else {
                SetAsRegularStage(data, unitSystem);
            }

            stageImage.Url = data.BadgeUrl;
            stageImage.Active = true;
            stageBackgroundMaskedImage.Url = data.BadgeUrl;
            stageBackgroundMaskedImage.Active = true;

            // N0 adds grouping and no decimals, so 1500 coins become "+1,500" under a culture that
            // groups with commas.
            coinsPerStage.Text = string.Format("+{0:N0}", data.VirtualRewards.Coins);
            coinsPerStage.TrimSize();
            xpPerStage.Text = string.Format("+{0:N0}", data.VirtualRewards.Experience);
            xpPerStage.TrimSize();
            
            // Only one reward value is shown: coins when they are above zero, otherwise XP, even
            // when the XP value is also zero. Both labels share one position, so they never
            // overlap on screen.
            if (0 < data.VirtualRewards.Coins) {
                coinsPerStage.Active = true;
                xpPerStage.Hidden = true;
            } else {
                coinsPerStage.Hidden = true;
                xpPerStage.Active = true;
            }
            
            
            // Old entries are destroyed before new ones are created, and the real rewards are
            // built synchronously, before the first await.
            ClearOldEntries();
            for (var i = 0; i < data.RealRewards.Count; ++i) {
                var rr = UIRect.Create<GlobalChallengeEntryView>(contentScrollView.Content.transform);
                rr.Set(data.RealRewards[i].Title, data.RealRewards[i].Description, data.RealRewards[i].ImageUrl,
                       EntryType.StageReward);
                realRewardsList.Add(rr);
            }

            var avatarPartsManager = IoC.Get<IAvatarPartsManager>();
            for (var i = 0; i < data.VirtualRewards.Parts.Count; ++i) {
                // The default token cannot be cancelled, so the lookup always runs to the end.
                // Staleness is caught afterwards: if call A (version 1) is waiting here and call B
                // raises setVersion to 2 and clears the lists, A returns without adding anything.
                var part = await avatarPartsManager.GetPartAsync(data.VirtualRewards.Parts[i].Id, new CancellationToken());
                if (version != setVersion) {
                    return;
                }
                var vr = UIRect.Create<GlobalChallengeEntryView>(contentScrollView.Content.transform);
                // Title and description come from the fetched part, while the image URL comes from
                // the stage's own part entry.
                vr.Set(part.Title, part.Description, data.VirtualRewards.Parts[i].ImageUrl, EntryType.StageReward);
                virtualRewardsList.Add(vr);
            }

            // Headings follow the counts in the data, not the entries built. A Set that returned
            // early never reaches these lines, and the newer call sets them instead.
            virtualRewardsLabel.Active = virtualRewardsDescLabel.Active = data.VirtualRewards.Parts.Count > 0;
            realRewardsLabel.Active = realRewardsDescLabel.Active = moreInfo.Active = data.RealRewards.Count > 0;

            // New entries change both the focus chain and the column height, so navigation and
            // layout are both flagged.
            NeedsUpdateNavigation = true;
            NeedsLayoutChildren = true;
        }


        private void SetAsFinalStage() {
            stageTargetLabel.Text = I18n.Get("GlobalChallengeDetailStageFinalTitle");
            // The final-stage title replaces the distance, and both descriptions switch to their
            // final-stage texts.
            stageTargetLabel.TrimSize();
            virtualRewardsDescLabel.Text = I18n.Get("GlobalChallengeVirtualRewardsFinalDescription");
            virtualRewardsDescLabel.TrimSize(CommonWidth);
            realRewardsDescLabel.Text = I18n.Get("GlobalChallengeRealRewardsFinalDescription");
            realRewardsDescLabel.TrimSize(CommonWidth);
        }

        private void SetAsRegularStage(GlobalChallengeStageViewModel data, UnitSystem unitSystem) {
            // Regular stages show the target distance in the given unit system and restore the
            // normal description texts.
            stageTargetLabel.Text = Units.FormatDistance(data.TargetMeters, unitSystem);
            stageTargetLabel.TrimSize();
            virtualRewardsDescLabel.Text = I18n.Get("GlobalChallengeVirtualRewardsDescription");
            virtualRewardsDescLabel.TrimSize(CommonWidth);
            realRewardsDescLabel.Text = I18n.Get("GlobalChallengeRealRewardsDescription");
            realRewardsDescLabel.TrimSize(CommonWidth);
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();
            closeButton.Right = Width - 10f;
            closeButton.Top = 40;
            
            contentScrollView.Position = Vector2.zero;
            contentScrollView.Size = new Vector2(Width, Height);

            // The 144-unit badge is centered 68 units from the top, and the 600-unit blurred copy
            // shares its center so it forms a halo behind it.
            stageImage.Size = new Vector2(144, 144);
            stageImage.CenterX = Width / 2;
            stageImage.Top = 68;

            stageBackgroundMaskedImage.Size = new Vector2(600, 600);
            stageBackgroundMaskedImage.Center = stageImage.Center;
            
            stageTargetLabel.Top = stageImage.Bottom + Margin;
            stageTargetLabel.CenterX = Width / 2;

            coinsPerStage.Top = stageTargetLabel.Bottom + Margin;
            coinsPerStage.CenterX = Width / 2;
            xpPerStage.Center = coinsPerStage.Center;

            virtualRewardsLabel.TrimSize(CommonWidth);
            virtualRewardsLabel.CenterX = Width / 2;
            // The virtual rewards section starts 68 units below the coin or XP row.
            virtualRewardsLabel.Top = coinsPerStage.Bottom + 68f;
            virtualRewardsDescLabel.TrimSize(CommonWidth);
            virtualRewardsDescLabel.Top = virtualRewardsLabel.Bottom + Margin;
            virtualRewardsDescLabel.CenterX = Width / 2;

            for (var i = 0; i < virtualRewardsList.Count; ++i) {
                virtualRewardsList[i].Left = virtualRewardsDescLabel.Left;
                virtualRewardsList[i].Width = CommonWidth;
                // The preferred height is set before Top because the next row reads this row's
                // Bottom.
                virtualRewardsList[i].SetPrefferedHeight();
                // Each row starts 40px below the previous row, or 40px below the description for
                // the first row.
                virtualRewardsList[i].Top = i == 0 ? virtualRewardsDescLabel.Bottom + 40 : virtualRewardsList[i - 1].Bottom + 40;
            }

            realRewardsLabel.TrimSize(CommonWidth);
            // Without virtual entries the real rewards heading sits directly under the virtual
            // description. Otherwise it sits 128 units below the last virtual entry.
            realRewardsLabel.Top = virtualRewardsList.Count == 0 ? virtualRewardsDescLabel.Bottom : virtualRewardsList.Last().Bottom + 128f;
            realRewardsLabel.CenterX = Width / 2;
            realRewardsDescLabel.TrimSize(CommonWidth);
            realRewardsDescLabel.Top = realRewardsLabel.Bottom + Margin;
            realRewardsDescLabel.CenterX = Width / 2;
            moreInfo.Left = realRewardsDescLabel.Left;
            moreInfo.Top = realRewardsDescLabel.Bottom + Margin;

            for (var i = 0; i < realRewardsList.Count; ++i) {
                realRewardsList[i].Left = realRewardsDescLabel.Left;
                realRewardsList[i].Width = CommonWidth;
                realRewardsList[i].SetPrefferedHeight();
                // Real reward entries start 40 units below the more-info link, one after another
                // with 40-unit gaps.
                realRewardsList[i].Top = i == 0 ? moreInfo.Bottom + 40 : realRewardsList[i - 1].Bottom + 40;
            }
            // The content height sets the scroll range: if the last real entry ends at 1400, the
            // content is 1520 tall.
            contentScrollView.Content.Height = realRewardsList.Count > 0 ? realRewardsList.Last().Bottom + 120 : realRewardsDescLabel.Bottom + 120;
        }
        
        /// <summary>
        /// Destroys every entry's GameObject and empties both lists, so later layout and navigation
        /// passes skip removed views.
        /// </summary>
        private void ClearOldEntries() {
            for (var i = 0; i < realRewardsList.Count; ++i) {
                Destroy(realRewardsList[i].gameObject);
            }

            realRewardsList.Clear();
            for (var i = 0; i < virtualRewardsList.Count; ++i) {
                Destroy(virtualRewardsList[i].gameObject);
            }

            virtualRewardsList.Clear();
        }

        protected override void InnerNavigation(UINavigation navigation) {
            var closeNode = navigation.Add(closeButton.ButtonComponent, null);
            var moreButtonNode = navigation.Add(moreInfo.ButtonComponent, null);
            // Focus starts on close. Close and more-info point to each other both up and down, so
            // with no reward entries focus just toggles between the two.
            navigation.Default = closeNode;
            closeNode.Down(moreButtonNode).Up(moreButtonNode);
            moreButtonNode.Up(closeNode).Down(closeNode);
            var nodes = GetRewardNodes(navigation);
            if (nodes.IsNullOrEmpty()) {
                return;
            }
            // With two entries the chain becomes more-info down to entry 0 and on to entry 1,
            // whose Down is null; each entry's Up points to the one before it, and more-info still
            // goes up to close.
            moreButtonNode.Down(nodes.First());
            for (var i = 0; i < nodes.Count; ++i) {
                nodes[i].Up(i == 0 ? moreButtonNode : nodes[i-1]);
                nodes[i].Down(i+1 < nodes.Count ? nodes[i+1] : null);
            }
         
        }


        /// <summary>
        /// Nodes come in display order, avatar-part entries first and then real rewards, and each
        /// node wraps the Selectable found on its entry's GameObject.
        /// </summary>
        private List<Node> GetRewardNodes(UINavigation navigation) {
            var nodes = new List<Node>();
            virtualRewardsList.ForEach(vr => {
                var n = navigation.Add(vr.GetComponent<UnityEngine.UI.Selectable>(),null);
                nodes.Add(n);
            });
            realRewardsList.ForEach(rr => {
                var n = navigation.Add(rr.GetComponent<UnityEngine.UI.Selectable>(),null);
                nodes.Add(n);
            });
            return nodes;
        }
    }
}
