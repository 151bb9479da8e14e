/*
 * Fills the challenge detail header with the title, subtitle, time status, an exact-time label,
 * status tags, attribute values, progress, the badge and sunbeams. The CreateProgressView override
 * makes ProgressView a ChallengeDetailProgressView, which the typed ChallengeProgressView property
 * depends on. A ChallengeControlComponent supplies only the unit system for the progress view.
 * LayoutChildren places the exact-time label on the same line as the top text, just to its right.
 */
using System.Linq;
using ArApp.Bff.Model;
using Sydenor.Backend.Utils;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage.Widgets;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Challenge.Common;
using Sydenor.UI.Challenge.Content.ControlComponents;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using Sydenor.Backend.Challenge.Models;

namespace Sydenor.UI.Challenge.Content {
    public class ChallengeDetailHeaderView : BaseChallengeDetailHeaderView<ChallengeHeaderViewModel> {
        #region Fields

        /// <summary>
        /// The as-cast gives null if the base creates a progress view of any other type;
        /// CreateProgressView below prevents that.
        /// </summary>
        private ChallengeDetailProgressView ChallengeProgressView => ProgressView as ChallengeDetailProgressView;

        private UILabel exactTimeLabel;
        private ChallengeControlComponent controlComponent;

        #endregion

        #region UI Lifecycle

        protected override DetailProgressView CreateProgressView(string goName) {
            return Create<ChallengeDetailProgressView>(MainBox, goName);
        }

        protected override void Initialize() {
            base.Initialize();

            controlComponent = AddComponent<ChallengeControlComponent>();

            exactTimeLabel = LabelFactory.Design3.Create(MainBox, "exactTimeLabel", LabelStyles.Text24, Colors.Design3.Text.Muted);

            // Each call moves the element to index 0. Sunbeams go last, so they end up first and
            // are drawn behind the badge.
            badge.SetAsFirstSibling();
            sunbeams.SetAsFirstSibling();
        }

        /// <summary>
        /// Fills the UI with data from ContentContainer.
        /// </summary>
        protected override void Populate() {
            // There is no null check here, so ContentContainer.Data and its Data must both be set
            // before Populate runs.
            var c = ContentContainer.Data.Data;
            SetTitle(c.Title);
            SetSubtitle(c.Descshort);
            SetTopText(ChallengeTimeHelper.GetChallengeTimeStatusText(c, true));

            exactTimeLabel.Text = ChallengeTimeHelper.GetChallengeExactTimeText(c);

            #region Attributes

            ClearTags();

            // Completed takes priority over signed, so at most one of the two tags is shown.
            if (c.IsCompleted) {
                AddDoneTag();
            } else if (c.IsSigned) {
                AddJoinedTag();
            }

            ClearAttributes();
            var formatter = new ChallengeFormatter(c);

            AddAttribute(formatter.JoinedRiders);
            // The segment count is shown only when no segment can be progressed; All returns true
            // for an empty list, so a challenge without segments also shows it.
            if (c.ChallengeSegments.All(s => !s.IsProgressable())) {
                AddAttribute(formatter.SegmentCount);
            }

            AddAttribute(formatter.Experience);
            AddAttribute(formatter.Coins);
            #endregion

            #region Progress

            ChallengeProgressView.Set(c, controlComponent.UnitSystem);

            #endregion

            #region Badge, sunbeams

            // The Url is cleared and the default texture set before the new logo Url is assigned.
            badge.Url = null;
            badge.Texture = DefaultBadge;
            badge.Url = c.LogoUrl;
            // Layout is requested again once the badge image has loaded.
            badge.Loaded += () => {
                NeedsLayoutChildren = true;
            };

            sunbeams.Active = c.IsCompleted;
            #endregion

            NeedsLayoutChildren = true;
        }


        protected override void LayoutChildren() {
            base.LayoutChildren();

            // The label is trimmed first so that its Right matches the text before the position is
            // set; it sits 16 units to the right of the top text.
            exactTimeLabel.TrimSize();

            exactTimeLabel.Left = topText.Right + 16;
            exactTimeLabel.Top = topText.Top;
        }
        #endregion
    }
}
