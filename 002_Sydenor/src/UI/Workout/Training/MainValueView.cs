/*
 * A single metric cell made of an icon, a large value label and a smaller unit label, both labels
 * with a drop shadow. In the default Horizontal direction the three parts stack top to bottom in a
 * 144-wide column. In Vertical they sit side by side in a fixed 182x67 box. The parent sets the
 * attribute and direction, feeds text through UpdateValue and calls TrimSize before positioning
 * the cell.
 */
using TMPro;
using PeldaRia.UI;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Device;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Workout.Training
{
    using ItemDirection = MainValueView.ItemDirection;

    public class MainValueView : UIRect
    {
        #region Private constants
        private const string PowerIconPath = "Images/Workouts/Icons/icon-power";
        private const string HeartRateIconPath = "Images/Workouts/Icons/icon-hr";
        private const string CadenceIconPath = "Images/Workouts/Icons/icon-cadence";
        private const string SpeedIconPath = "Images/Workouts/Icons/icon-speed";
        private const string DistanceIconPath = "Images/Workouts/Icons/icon-distance";
        private const string ClimbIconPath = "Images/Workouts/Icons/icon-climb";

        private const float IconSize = 26.5f;
        private const int IconSpacing = 8;
        private const int ViewWidth = 144;

        /// <summary>
        /// Backing value for ValueHeight. It starts at the same 56 used to create the value label.
        /// </summary>
        private float valueSize = 56; 
        #endregion

        private UILabel valueLabel;
        private UILabel unitLabel;
        private UIImage valueIcon;
        private ItemDirection direction;

        /// <summary>
        /// Setting it also changes the value label's font size and lays out immediately, not on the
        /// next pass.
        /// </summary>
        public float ValueHeight {
            get => valueSize;
            set {
                valueSize = value;
                valueLabel.FontSize = (int)value;
                NeedsLayoutChildren = true;
                LayoutChildrenIfNeeded();
            }
        }

        /// <summary>
        /// Acts only on a change. Horizontal centers the value text, Vertical right-aligns it.
        /// </summary>
        public ItemDirection Direction
        {
            get => direction; set
            {
                if (direction != value) {
                direction = value;
                valueLabel.HorizontalAlignment = direction == ItemDirection.Horizontal ?  HorizontalAlignmentOptions.Center : HorizontalAlignmentOptions.Right;
                NeedsLayoutChildren = true;
                }
            }
        }

        #region Override methods

        protected override void Initialize()
        {
            base.Initialize();
            valueLabel = LabelFactory.Create(transform, 56, Fonts.Workouts.Roboto700);
            valueLabel.name = "valueLabel";
            valueLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            valueLabel.Color = Colors.Workouts.White;
            CreateShadow(valueLabel);

            unitLabel = LabelFactory.Create(transform, 20, Fonts.Workouts.Roboto500);
            unitLabel.name = "unitLabel";
            unitLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            unitLabel.Color = Colors.Workouts.Light;
            CreateShadow(unitLabel);

            valueIcon = UIRect.Create<UIImage>(transform);
            valueIcon.Size = new Vector2(IconSize, IconSize);

        }
        #endregion

        public void Highlight(bool highlight)
        {
            // Highlighting recolors the value and the icon together. The unit label keeps its
            // color.
            valueLabel.Color = valueIcon.Color = highlight ? Colors.Workouts.IndicationRed : Colors.Workouts.White;
        }

        private void CreateShadow(UILabel label)
        {
            var shadow = label.AddComponent<Shadow>();
            shadow.effectColor = Colors.Workouts.Black;
            // The shadow is offset 1 left and 2 down.
            shadow.effectDistance = new Vector2(-1, -2);
        }

        public void SetAttribute(UiSydenorAttribute attribute)
        {
            // Slope uses the climb icon. Any other attribute keeps the current sprite.
            valueIcon.Sprite = attribute switch
            {
                UiSydenorAttribute.Power => Resources.Load<Sprite>(PowerIconPath),
                UiSydenorAttribute.HeartRate => Resources.Load<Sprite>(HeartRateIconPath),
                UiSydenorAttribute.Cadence => Resources.Load<Sprite>(CadenceIconPath),
                UiSydenorAttribute.Speed => Resources.Load<Sprite>(SpeedIconPath),
                UiSydenorAttribute.Distance => Resources.Load<Sprite>(DistanceIconPath),
                UiSydenorAttribute.Slope => Resources.Load<Sprite>(ClimbIconPath),
                _ => valueIcon.Sprite
            };
        }

        public void UpdateValue(string value, string unit)
        {
            // In Vertical mode the labels are sized to their text, so a change in text length
            // needs a relayout. Horizontal mode uses fixed label widths.
            if (Direction == ItemDirection.Vertical && value.Length != valueLabel.Text.Length) NeedsLayoutChildren = true;
            valueLabel.Text = value;
            unitLabel.Text = unit;
        }

        /// <summary>
        /// The horizontal height uses the label heights set in LayoutChildren. For example: 26.5
        /// icon + 8 spacing + 56 value + 24 unit = 114.5.
        /// </summary>
        public void TrimSize()
        {
            if (Direction == ItemDirection.Horizontal)
            {
                Width = ViewWidth;
                Height = valueIcon.Height + IconSpacing + valueLabel.Height + unitLabel.Height;
            }
            else
            {
                Width = 182;
                Height = 67;
            }

        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            if (Direction == ItemDirection.Horizontal)
            {
                // Horizontal: the icon is centered in the 144 column, then the value and unit
                // labels follow it downward at full column width.
                valueIcon.CenterX = ViewWidth * 0.5f;
                valueLabel.Size = new Vector2(ViewWidth, ValueHeight);
                valueLabel.Top = valueIcon.Bottom + IconSpacing;
                unitLabel.Size = new Vector2(ViewWidth, 24);
                unitLabel.Top = valueLabel.Bottom;
            }
            else
            {
                // Vertical: the labels are trimmed to their text, the value width is then forced
                // to 100, and icon, value and unit follow left to right with gaps of 12 and 8.
                valueLabel.TrimHeight();
                unitLabel.TrimSize();
                valueLabel.Width = 100;
                valueIcon.CenterY = valueLabel.CenterY = Height * 0.5f;
                // The unit's bottom is raised 8 above the value's bottom.
                unitLabel.Bottom = valueLabel.Bottom - 8;
                valueLabel.Left = valueIcon.Right + 12;
                unitLabel.Left = valueLabel.Right + 8;
            }
        }

        public enum ItemDirection
        {
            Horizontal,
            Vertical
        }
    }
}
