/*
 * Shows the main rider's time gap to the leader and the power savings as two label pairs on a 200
 * by 70 black rounded panel. The savings pair sits on its own dark gray rounded background, 100
 * wide. UpdateMainRider rewrites the caption and both values, and LayoutChildren positions the
 * value and caption labels within their parents. The inherited disconnected overlay is moved above
 * all of these labels.
 */
using Sydenor.Backend.Translation;
using System;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using UnityEngine;

namespace Sydenor.UI.Training.Magnet
{
    public class SimpleMagnetView : MagnetViewBase
    {
        private UILabel timeLossValueLabel;
        private UILabel timeLossLabel;
        private UILabel powerSavingsValueLabel;
        private UILabel powerSavingsLabel;
        private UIView powerSavingsBackground;

        protected override void Initialize()
        {
            base.Initialize();
            Size = new Vector2(200, 70);
            BackgroundColor = Colors.Black;
            SetCornerRadius(16);

            // The savings labels are children of this background, so they are laid out relative to
            // it rather than to the whole panel.
            powerSavingsBackground = UIRect.Create<UIView>(transform); 
            powerSavingsBackground.Size = new Vector2(100, 70);
            powerSavingsBackground.BackgroundColor = Colors.DarkGray;
            powerSavingsBackground.SetCornerRadius(16);
            
            timeLossValueLabel = LabelFactory.Create(transform, 36, FontTypeFace.Monospaced);
            timeLossValueLabel.Color = Colors.White;
            timeLossValueLabel.Size = new Vector2(90, 50);
            timeLossValueLabel.Alignment = TextAnchor.MiddleRight;
            timeLossValueLabel.EnableAutoSizing = true;
            timeLossValueLabel.FontSizeMax = 36;

            timeLossLabel = LabelFactory.Create(transform, 12, FontTypeFace.Proportional);
            timeLossLabel.Color = Colors.White;
            timeLossLabel.Size = new Vector2(100, 10);
            timeLossLabel.Alignment = TextAnchor.MiddleCenter;

            powerSavingsValueLabel = LabelFactory.Create(powerSavingsBackground.transform, 36, FontTypeFace.Monospaced);
            powerSavingsValueLabel.Color = Colors.Yellow;
            powerSavingsValueLabel.Size = new Vector2(90, 50);
            powerSavingsValueLabel.Alignment = TextAnchor.MiddleRight;
            powerSavingsValueLabel.EnableAutoSizing = true;
            powerSavingsValueLabel.FontSizeMax = 36;

            powerSavingsLabel = LabelFactory.Create(powerSavingsBackground.transform, 12, FontTypeFace.Proportional);
            powerSavingsLabel.Color = Colors.Yellow;
            powerSavingsLabel.Text = I18n.Training.Get("magnetViewPowerSavings");
            powerSavingsLabel.Size = new Vector2(100, 10);
            powerSavingsLabel.Alignment = TextAnchor.MiddleCenter;
            
            // Moving the overlay after the labels keeps it drawn over them when the leader is
            // disconnected.
            leaderDisconnectedOverlay.SetAsLastSibling();
        }
        
        public override void UpdateMainRider(double gapSeconds, double savings)
        {
            // A positive gap reads as behind the leader, and zero or negative reads as ahead.
            // Example: -3.2 shows the "ahead" caption, with the value formatted from 3.2.
            timeLossLabel.Text = gapSeconds > 0 ? I18n.Training.Get("magnetViewBehindLeader") : I18n.Training.Get("magnetViewAheadOfLeader");
            timeLossValueLabel.Text = TimeFormatter.Format(Math.Abs(gapSeconds), TimeFormat.Style15);
            // Savings are rounded to a whole number, so 12.6 shows as "13%".
            powerSavingsValueLabel.Text = $"{savings:0}%";
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            powerSavingsBackground.Layout(1, 1, 1, 1, 0, 0, 0, 0);
                
            timeLossValueLabel.Layout(0, 0.5f, 0, 0.5f, 0, 0, 0, 5);
            timeLossLabel.Layout(0.25f, 1, 0.5f, 1, 0, 0, 0, 10);

            powerSavingsValueLabel.Layout(0, 0.5f, 0, 0.5f, 0, 0, 0, 5);
            powerSavingsLabel.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 10);
        }
    }
}
