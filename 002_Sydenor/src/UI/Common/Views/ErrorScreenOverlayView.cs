/*
 * Full-screen error variant that adds a large centered title above the inherited message and retry
 * button, and swaps in its own message text. Its layout runs the base layout first, then restacks
 * title, label and button with VerticalSpace gaps from the top. It finally shifts all three down
 * by half the remaining height, which centers the stack.
 */
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;

namespace Sydenor.UI.Common.Views
{
    public class ErrorScreenOverlayView : ErrorContainerOverlayView
    {
	    protected UILabel title;
	    
	    protected override void Initialize()
	    {
		    base.Initialize();
		    title = LabelFactory.Design3.Create(transform,
			    nameof(title), LabelStyles.Display60, Colors.Design3.Text.Default,
			    I18n.Get("errorScreenTitle"));
		    title.VerticalAlignment = TMPro.VerticalAlignmentOptions.Geometry;
		    title.HorizontalAlignment = TMPro.HorizontalAlignmentOptions.Center;
		    Label.Text = I18n.Get("errorScreenLabel");
	    }

	    protected override void LayoutChildren()
	    {
		    base.LayoutChildren();
		    title.TrimSize(Width);
		    title.CenterX = Width * 0.5f;
		    title.Top = 0f;
		    // Caps the message width at 840 whatever the view width, so long text wraps in a
		    // narrower column than the title.
		    Label.TrimSize(840f);
		    Label.Top = title.Bottom + VerticalSpace;
		    Label.CenterX = Width / 2f;
		    Button.Top = Label.Bottom + VerticalSpace;
		    
		    // For example, Height 1080 and Button.Bottom 480 add 300 to every Top.
		    var space = (Height - Button.Bottom) / 2;
		    title.Top += space;
		    Label.Top += space;
		    Button.Top += space;
	    }
    }
}
