/*
 * Shows a spinner and a localized "preparing" label as one horizontal row, centered both ways in
 * the view.
 */
using Sydenor.UI.Common.Content.ContainerViews;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Consts;
using Sydenor.Backend.Translation;
using PeldaRia.UI;

namespace Sydenor.UI.MandatoryLoadingScreen
{
    public class MandatoryDataLoadingView
        : UIView
    {
        private LoadingView loadingView;
        private UILabel loadingLabel;

        protected override void Initialize()
        {
            base.Initialize();
            loadingView = UIRect.Create<LoadingView>(base.transform);
            loadingView.name = "loadingView";
            loadingLabel = LabelFactory.Design3.Create(
                base.transform,
                "loadingLabel",
                LabelStyles.Uppercase24,
                Colors.Design3.Text.Default,
                I18n.Other.Get("mandatoryDataPreparingExperience"));
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // Both children are sized before the row width is measured from them.
            loadingView.SetPreferredSize();
            loadingLabel.TrimSize();
            const int spinnerLabelSpacing = 32;
            // For example, a spinner of 48, a label of 300 and spacing of 32 give a row of 380. In
            // a width of 1000 the spinner starts at 310 and the label at 390.
            float w = loadingView.Width + loadingLabel.Width + spinnerLabelSpacing;
            loadingView.Left = (Width - w) / 2;
            loadingView.CenterY = Height / 2;
            loadingLabel.Left = loadingView.Right + spinnerLabelSpacing;
            loadingLabel.CenterY = Height / 2;
        }
    }
}
