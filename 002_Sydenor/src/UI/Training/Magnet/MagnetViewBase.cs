/*
 * Base for the magnet views. It builds a black, rounded overlay holding a centred, translated
 * leader-disconnected message, keeps it hidden at start, and resizes the overlay and label to the
 * view on every layout. Subclasses supply UpdateMainRider and may override
 * ShowLeaderDisconnectedOverlay.
 */
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using PeldaRia.UI;
using UnityEngine;
using Sydenor.Backend.Translation;

namespace Sydenor.UI.Training.Magnet
{
    public abstract class MagnetViewBase : UIView
    {
        /// <summary>
        /// Protected so that subclasses can move it last among the siblings after adding their own
        /// children, which keeps it drawn on top of them.
        /// </summary>
        protected UIView leaderDisconnectedOverlay;
        private UILabel leaderDisconnectedLabel;
        
        public abstract void UpdateMainRider(double gapSeconds, double savings);
        
        protected override void Initialize()
        {
            base.Initialize();
            leaderDisconnectedOverlay = UIRect.Create<UIView>(transform);
            leaderDisconnectedOverlay.SetCornerRadius(16);
            leaderDisconnectedOverlay.BackgroundColor = Colors.Black;
            
            leaderDisconnectedLabel = LabelFactory.Create(leaderDisconnectedOverlay.transform, 19, Fonts.WorkSansBold);
            leaderDisconnectedLabel.Color = Colors.White;
            leaderDisconnectedLabel.Alignment = TextAnchor.MiddleCenter;
            leaderDisconnectedLabel.Text = I18n.Training.Get("groupRideLeaderDisconnectedText");
            
            // Hidden until ShowLeaderDisconnectedOverlay(true) is called.
            leaderDisconnectedOverlay.Active=false;
        }
        
        public virtual void ShowLeaderDisconnectedOverlay(bool show)
        {
            leaderDisconnectedOverlay.Active = show;
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            leaderDisconnectedOverlay.Size = Size;
            leaderDisconnectedLabel.Size = Size;
        }
    }
}
