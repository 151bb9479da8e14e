/*
 * Shows either one activity insight or a promotion for the riders portal, chosen by HasInsight.
 * When an insight exists, its hex colour tints the title and the icon. The same colour feeds a
 * radial gradient texture behind the widget. The primary and secondary value blocks appear only
 * when the insight has those values. Without an insight, only the promotion is displayed and its
 * button is wired to the supplied action.
 */
using System;
using Sydenor.Backend.Activity.Summary.Model;
using Sydenor.Backend.Utils;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.Utils.Drawing;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.ActivitySummary
{
    public class InsightsWidget : UitkTemplateScript
    {
        private readonly VisualElement backgroundGradient;
        private readonly VisualElement content;
        private readonly VisualElement primaryVE;
        private readonly Label primaryTitle;
        private readonly Label primaryValue;
        private readonly VisualElement secondaryVE;
        private readonly Label secondaryTitle;
        private readonly Label secondaryValue;
        private readonly Label title;
        private readonly VisualElement icon;
        private readonly VisualElement ridersPortalPromo;

        public InsightsWidget(VisualElement root) : base(root)
        {
            backgroundGradient = Root.AssertQ("BackgroundGradient");
            content = Root.AssertQ("Content");
            title = content.AssertQ<Label>("Message");
            icon = content.AssertQ("Icon");
            primaryVE = content.AssertQ("Primary");
            primaryTitle = primaryVE.AssertQ<Label>("Title");
            primaryValue = primaryVE.AssertQ<Label>("Value");
            secondaryVE = content.AssertQ("Secondary");
            secondaryTitle = secondaryVE.AssertQ<Label>("Title");
            secondaryValue = secondaryVE.AssertQ<Label>("Value");
            ridersPortalPromo = Root.AssertQ("RidersPortalPromo");
        }

        public void Set(ActivitySummaryInsightsViewModel insights, Action openRidersPortalAction)
        {
            // The promo and the insight content are mutually exclusive, so exactly one of them is
            // displayed.
            ridersPortalPromo.SetDisplay(!insights.HasInsight);
            content.SetDisplay(insights.HasInsight);
            if (!insights.HasInsight)
            {
                // The action is registered together with the "insights/show-more" string; nothing
                // else is set when there is no insight.
                ridersPortalPromo.AssertQ<Button>("Button").Clicked(openRidersPortalAction, "insights/show-more");
                return;
            }

            var insight = insights.GetInsight();
            var color = ColorUtils.FromHex(insight.Color);
            title.style.color = color;
            // The gradient fades from the insight colour at 0.4 alpha to the same colour at 0
            // alpha.
            Color[] colors = { Colors.WithAlpha(color, 0.4f), Colors.WithAlpha(color, 0) };
            // A new gradient texture is generated on every call that has an insight.
            backgroundGradient.style.backgroundImage = Graphics2DUtils.CreateRadialGradientTexture(635, colors, null, .5f, 1f);
            title.text = insight.Title;
            // The icon is loaded from Resources by the path the insight holds and then tinted with
            // the title colour.
            icon.style.backgroundImage = Resources.Load<Texture2D>(insight.Icon);
            icon.style.unityBackgroundImageTintColor = color;
            
            // When a value is missing, its block is hidden and its labels are not rewritten, so
            // they keep any earlier text.
            primaryVE.SetDisplay(insight.HasPrimaryValue());
            if (insight.HasPrimaryValue())
            {
                primaryTitle.text = insight.PrimaryValueTitle;
                primaryValue.text = insight.PrimaryValue;
            }

            secondaryVE.SetDisplay(insight.HasSecondaryValue());
            if (insight.HasSecondaryValue())
            {
                secondaryTitle.text = insight.SecondaryValueTitle;
                secondaryValue.text = insight.SecondaryValue;
            }
        }
    }
}
