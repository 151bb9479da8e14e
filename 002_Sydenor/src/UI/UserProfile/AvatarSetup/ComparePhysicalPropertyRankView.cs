/*
 * A rank row that compares the current rank with another rank. It labels the property as weight or
 * aero, shows the compared rank times ten, and colors the dots between the two ranks positive or
 * negative. It reuses its base class's dots and icon, and its layout places the two labels beside
 * them.
 */
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.NewContent.Tiles;
using Type = Sydenor.Backend.Avatar.AvatarPhysicsData.Type;

using PeldaRia.UI;
using PeldaRia.Utils;

using System.Linq;

using Sydenor.Backend.Translation;

using static Sydenor.UI.Common.Consts.Colors;

namespace Sydenor.UI.UserProfile.AvatarSetup
{
    public class ComparePhysicalPropertyRankView : PhysicalPropertyRankView
    {
        private UILabel propertyLabel;
        private UILabel valueLabel;

        /// <summary>
        /// Reading this trims the property label first, so the value returned is the text width.
        /// </summary>
        public float LabelWidth
        {
            get
            {
                propertyLabel.TrimWidth();
                return propertyLabel.Width;
            }
        }
        protected override void Initialize()
        {
            base.Initialize();

            propertyLabel = LabelFactory.Design3.Create(transform, "propertyLabel", LabelStyles.Text20, Design3.Text.Default);
            valueLabel = LabelFactory.Design3.Create(transform, "valueLabel", LabelStyles.Text20, Design3.Text.Default);
        }

        public void Set(Type type, int maxRank, int rank, int compareToRank)
        {
            // Any type other than Weight gets the aero label.
            propertyLabel.Text = I18n.Get(type == Type.Weight ? "GarageWeightLabel" : "GarageAeroLabel");
            valueLabel.Text = $"{compareToRank * 10}";
            Set(type, maxRank, rank);
            valueLabel.Color = Design3.Text.Default;

            // With rank 3 and compareToRank 5, the dots at index 3 and 4 turn positive and the
            // value reads 50. With rank 4 and compareToRank 2, dots 2 and 3 turn negative. Equal
            // ranks keep the default color.
            if (compareToRank > rank)
            {
                dots.Skip(rank).Take(compareToRank - rank).ForEach(d => d.BackgroundColor = Design3.Icon.Positive);
                valueLabel.Color = Design3.Icon.Positive;
            }
            else if (compareToRank < rank)
            {
                dots.Skip(compareToRank).Take(rank - compareToRank).ForEach(d => d.BackgroundColor = Design3.Icon.Negative);
                valueLabel.Color = Design3.Icon.Negative;
            }
        }

        public override void TrimSize()
        {
            propertyLabel.TrimWidth();
            base.TrimSize();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            propertyLabel.TrimSize();
            propertyLabel.Left = icon.Right + 12f;
            propertyLabel.CenterY = icon.CenterY;

            valueLabel.TrimSize();

            // Without dots, the value label keeps its trimmed size but is not placed.
            if (dots.IsNullOrEmpty())
            {
                return;
            }

            valueLabel.Left = dots.Last().Right + 32f;
            valueLabel.CenterY = icon.CenterY;
        }
    }
}
