/*
 * Shows a muted translated text label followed by a text-link button that opens a fixed web
 * address when pressed, both on one row.
 */
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Colors = Sydenor.UI.Common.Consts.Colors;
using PeldaRia.UI;
using Sydenor.Backend.Translation;

namespace Sydenor.UI.Common.Content.ContainerViews.DetailPage.TableCells
{
    public class MoreInformationLabel : UIRect
    {
        private UILabel label;
        private Sydenor.UI.Common.Buttons.SimpleButton button;

        protected override void Initialize()
        {
            base.Initialize();

            label = LabelFactory.Design3.Create(transform, "infoLabel", LabelStyles.Text24, Colors.Design3.Text.Muted, I18n.Get("MoreInformationOnLabel"));
            button = ButtonFactory.Design3.Create(transform, "infoLabel", ButtonStyles.TextLinkButton, " Sydenor.com", null, true, () => {
                UIUtils.OpenUrl("https://home.example");
            });
            // The button is placed right after the label only here, so a later change in the
            // label's width does not move the button.
            button.Left = label.Right;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // On every layout both children take this rect's height so they line up on one row.
            label.Height = button.Height = Height;
        }
    }
}
