using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using static Sydenor.UI.Common.Navigation.Node;
using Sydenor.UI.Common.Search.FilterPanel;
using Sydenor.UI.Common.Search.FilterPanel.Design3;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Route.Dialogs.RideSettings
{
    /// <summary>
    /// Row of fixed height 72 with a muted title on the left and a bold, right-aligned value.
    /// Subclasses place the value's right edge next to their own control.
    /// </summary>
    public abstract class PanelSettingsItem : UIRect
    {
        protected UILabel titleLabel;
        protected UILabel valueLabel;
 
        /// <summary>
        /// Setting either text re-runs layout, because the label sizes are trimmed to their text.
        /// </summary>
        public string Title
        {
            set
            {
                titleLabel.Text = value;
                NeedsLayoutChildren = true;
            }

            get => titleLabel.Text;
        }

        public string Value
        {
            set
            {
                valueLabel.Text = value;
                NeedsLayoutChildren = true;
            }

            get => valueLabel.Text;
        }

        protected override void Initialize()
        {
            base.Initialize();
            LayoutChildrenMode = LayoutChildrenModeType.Width;
            Height = 72f;

            titleLabel = LabelFactory.Design3.Create(transform, "titleLabel",
                LabelStyles.Text24, Common.Consts.Colors.Design3.Text.Muted);
            
            valueLabel = LabelFactory.Design3.Create(transform, "valueLabel",
                LabelStyles.Text40ExtraBold, Common.Consts.Colors.Design3.Text.Default);
            valueLabel.Alignment = TextAnchor.MiddleRight;
        }

        /// <summary>
        /// Only vertical centring and the title's left edge are set here; the value's horizontal
        /// position is left to the subclass.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            titleLabel.TrimSize();
            titleLabel.Left = 0;
            titleLabel.CenterY = Height * 0.5f;
            
            valueLabel.TrimSize();
            valueLabel.CenterY = Height * 0.5f;
        }
    }
}
