/*
 * A vertical group of avatar setup buttons under an uppercase headline. CreateButton appends
 * buttons in order, SetPreferredSize computes the group size from the headline and the button
 * count, and LayoutChildren puts the headline at the top and each button below it at full group
 * width.
 */
using System;
using System.Collections.Generic;
using TMPro;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.UserProfile.AvatarSetup
{
    public class AvatarSetupMainScreenButtonGroupView : UIView
    {
        private const float HeadlineSpacing = 48;
        private const float ButtonSpacing = 16;

        public IReadOnlyList<AvatarSetupMainScreenButton> Buttons => buttons;
        
        private UILabel headline;
        private List<AvatarSetupMainScreenButton> buttons;

        protected override void Initialize()
        {
            base.Initialize();

            buttons = new List<AvatarSetupMainScreenButton>();

            headline = LabelFactory.Design3.Create(
                transform,
                name: "headline",
                style: LabelStyles.Uppercase24,
                color: Colors.Design3.Text.Default);
            
            headline.OverflowMode = TextOverflowModes.Truncate;

            headline.HorizontalAlignment = HorizontalAlignmentOptions.Left;
            headline.VerticalAlignment = VerticalAlignmentOptions.Top;
        }

        public void SetHeadline(string headlineText)
        {
            headline.Text = headlineText;
            headline.TrimSize();
            NeedsLayoutChildren = true;
        }

        public AvatarSetupMainScreenButton CreateButton(Action<string, string> action, string id, string title)
        {
            var button = UIRect.Create<AvatarSetupMainScreenButton>(transform, name: $"Button_{title}");
            button.Set(action, id, title);
            buttons.Add(button);
            return button;
        }

        public void SetPreferredSize(float forceWidth = -1f)
        {
            float width, height;
            // Height assumes every button is as tall as the first: a 30-high headline and three
            // 72-high buttons give 30 + 48 + 3 * 88 - 16 = 326, with no spacing after the last
            // button.
            if (buttons.Count > 0)
            {
                width = buttons[0].Width;
                height = headline.Height + HeadlineSpacing + buttons.Count * (buttons[0].Height + ButtonSpacing) - ButtonSpacing;
            }
            else
            {
                // With no buttons the group is just the headline plus its spacing.
                width = headline.Width;
                height = headline.Height + HeadlineSpacing;
            }

            // The default -1 keeps the computed width; any width of zero or more overrides it.
            if (forceWidth >= 0)
                width = forceWidth;

            Size = new Vector2(width, height);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            headline.Position = Vector2.zero;
            for (var i = 0; i < buttons.Count; i++)
            {
                var button = buttons[i];
                // This is the same formula as in SetPreferredSize, so the buttons fill exactly the
                // computed height.
                button.Top = headline.Height + HeadlineSpacing + i * (button.Height + ButtonSpacing);
                button.Width = Width;
            }
        }
    }
}
