/*
 * Fills a container with a muted error message and a retry button, centered together vertically.
 * Clicking the button calls whatever Retry holds at that moment.
 */
using System;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Content.ContainerViews;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Views
{
    public class ErrorContainerOverlayView : UIView, IIgnoreDynamicHeight
    {
        protected const float VerticalSpace = 32;
	    
        protected UILabel Label;
        protected SimpleButton Button;
        
        public Action Retry { get; set; }
        public Button ButtonComponent => Button.ButtonComponent;

        protected override void Initialize()
	    {
		    base.Initialize();
		    Label = LabelFactory.Design3.Create(transform, nameof(Label), LabelStyles.Text24Bold,
			    Colors.Design3.Text.Muted, I18n.Get("errorViewLabel"));
		    Label.HorizontalAlignment = TMPro.HorizontalAlignmentOptions.Center;
		    Button = ButtonFactory.Design3.Create(transform, nameof(Button), ButtonStyles.Tertiary.Large,
			    I18n.Get("errorViewRetryButton"),
			    action: () => { Retry?.Invoke(); });
	    }

	    protected override void LayoutChildren()
	    {
		    base.LayoutChildren();

		    Label.TrimSize(Width);

		    // Half the leftover height goes above the label. For example, Height 400, label 40 and
		    // button 80 give (400 - 152) / 2 = 124.
		    var space = (Height - (Label.Height + Button.Height + VerticalSpace)) * 0.5f;

		    Label.CenterX = Button.CenterX = Width * 0.5f;

		    Label.Top = space;

		    Button.Top = Label.Bottom + VerticalSpace;
	    }
    }
}
