/*
 * A grid of device hardware details in which each caption label is paired with a value label.
 * Initialize creates the labels, captures the grid from the Layout property once and styles every
 * cell. LayoutChildren then sizes the cells from the column width fractions. A null cell hands its
 * column's width to the label to its left, so one value can span several columns. Subclasses can
 * change the grid, the colours and the column fractions through the virtual members. The Set
 * methods fill the value labels, and Clear and ShowEmpty empty or hide them.
 */
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using TMPro;
using UnityEngine;
using System.Linq;

namespace Sydenor.UI.Device
{
    public class HWInfoView : UIView
    {
        protected UILabel manufactureLabel;
        protected UILabel manufactureValueLabel;
        
        protected UILabel firmwareLabel;
        protected UILabel firmwareValueLabel;
        
        protected UILabel softwareLabel;
        protected UILabel softwareValueLabel;
        
        protected UILabel hardwareLabel;
        protected UILabel hardwareValueLabel;
        
        protected UILabel serialLabel;
        protected UILabel serialValueLabel;
        
        protected UILabel modelLabel;
        protected UILabel modelValueLabel;
        
        protected UILabel sensorLocationLabel;
        protected UILabel sensorLocationValueLabel;
        
        /// <summary>
        /// Each row's height is set in LayoutChildren as Height divided by the number of rows.
        /// </summary>
        private float labelHeight;

        /// <summary>
        /// The grid captured in Initialize. LayoutChildren and SetFontSize depend on it being set.
        /// </summary>
        protected UILabel[][] layout;
        
        /// <summary>
        /// Fractions of the view width for each column. The last entry is filled in by Initialize
        /// so that the four add up to 1.
        /// </summary>
        private static readonly float[] columnPercentileWidths = new[]
        {
            0.35f,
            0.18f,
            0.32f,
            0f
        };

        protected virtual float[] ColumnPercentileWidths => columnPercentileWidths;

        protected override void Initialize()
        {
            base.Initialize();
            
            // Writes into the array that ColumnPercentileWidths returns, which for the default is
            // the static array shared by all instances. The fourth column becomes 1 -
            // (0.35+0.18+0.32) = 0.15.
            ColumnPercentileWidths[3] = 1 - ColumnPercentileWidths.Take(3).Sum();
            
            manufactureLabel = LabelFactory.Design3.Create(transform, nameof(manufactureLabel), LabelStyles.Text16Bold, Colors.Design3.Text.Default, I18n.Settings.Get("deviceManufacturerNameLabel"));
            manufactureValueLabel = LabelFactory.Design3.Create(transform, nameof(manufactureValueLabel), LabelStyles.Text16, Colors.Design3.Text.Muted);
            
            softwareLabel = LabelFactory.Design3.Create(transform, nameof(softwareLabel), LabelStyles.Text16Bold, Colors.Design3.Text.Default, I18n.Settings.Get("deviceSoftwareRevisionLabel"));
            softwareValueLabel = LabelFactory.Design3.Create(transform, nameof(softwareValueLabel), LabelStyles.Text16, Colors.Design3.Text.Muted);
            
            firmwareLabel = LabelFactory.Design3.Create(transform, nameof(firmwareLabel), LabelStyles.Text16Bold, Colors.Design3.Text.Default, I18n.Settings.Get("deviceFirmwareRevisionLabel"));
            firmwareValueLabel = LabelFactory.Design3.Create(transform, nameof(firmwareValueLabel), LabelStyles.Text16, Colors.Design3.Text.Muted);
            
            hardwareLabel = LabelFactory.Design3.Create(transform, nameof(hardwareLabel), LabelStyles.Text16Bold, Colors.Design3.Text.Default, I18n.Settings.Get("deviceHardwareRevisionLabel"));
            hardwareValueLabel = LabelFactory.Design3.Create(transform, nameof(hardwareValueLabel), LabelStyles.Text16, Colors.Design3.Text.Muted);
            
            serialLabel = LabelFactory.Design3.Create(transform, nameof(serialLabel), LabelStyles.Text16Bold, Colors.Design3.Text.Default, I18n.Settings.Get("deviceSerialNumberLabel"));
            serialValueLabel = LabelFactory.Design3.Create(transform, nameof(serialValueLabel), LabelStyles.Text16, Colors.Design3.Text.Muted);
            
            modelLabel = LabelFactory.Design3.Create(transform, nameof(modelLabel), LabelStyles.Text16Bold, Colors.Design3.Text.Default, I18n.Settings.Get("deviceModelNumberLabel"));
            modelValueLabel = LabelFactory.Design3.Create(transform, nameof(modelValueLabel), LabelStyles.Text16, Colors.Design3.Text.Muted);
            
            sensorLocationLabel = LabelFactory.Design3.Create(transform, nameof(sensorLocationLabel), LabelStyles.Text16Bold, Colors.Design3.Text.Default, I18n.Settings.Get("deviceSensorLocationLabel"));
            sensorLocationValueLabel = LabelFactory.Design3.Create(transform, nameof(sensorLocationValueLabel), LabelStyles.Text16, Colors.Design3.Text.Muted);

            // Layout builds a new array on each call, so it is read once, after every label
            // exists.
            layout = Layout;

            for (byte y = 0; y < layout.Length; y++)
            {
                for (byte x = 0; x < layout[y].Length; x++)
                {
                    if (!layout[y][x])
                        continue;
                    
                    layout[y][x].Alignment = TextAnchor.MiddleLeft;
                    layout[y][x].TextComponent.lineSpacing = 1.2f;
                    // Even columns are captions and odd columns are values, and they are coloured
                    // that way. The Unity object test skips null cells.
                    layout[y][x].Color = x % 2 == 0 ? LabelColor : ValueColor;
                }
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // For example, with 4 rows and a height of 200, each row is 50 px tall.
            labelHeight = Height / layout.Length;
            
            UILabel longest = null;

            for (byte y = 0; y < layout.Length; y++)
            {
                for (byte x = 0; x < layout[y].Length; x++)
                {
                    if (layout[y][x])
                    {
                        // Remembers the last real label in the row so that the null cells after it
                        // can widen it.
                        longest = layout[y][x];
                        LayoutLabel(longest, x, y);
                        continue;
                    }
                    
                    // A null cell adds its column's width to the label before it. In row 0, the
                    // manufacturer value gets 0.18W + 0.32W + 0.15W = 0.65W.
                    if (longest)
                        longest.Width += ColumnPercentileWidths[x] * Width;

                }

                // Reset for each row, so a row that starts with a null cell never widens a label
                // from the row before.
                longest = null;
            }
        }

        protected virtual Color LabelColor => Colors.Design3.Text.Default;
        protected virtual Color ValueColor => Colors.Design3.Text.Muted;
        
        protected virtual UILabel[][] Layout =>
            new[]
            {
                new[]
                {
                    manufactureLabel, manufactureValueLabel, null, null
                },
                new[]
                {
                    firmwareLabel, firmwareValueLabel,
                    serialLabel, serialValueLabel
                },
                new[]
                {
                    softwareLabel, softwareValueLabel,
                    modelLabel, modelValueLabel
                },
                new[]
                {
                    hardwareLabel, hardwareValueLabel,
                    sensorLocationLabel, sensorLocationValueLabel
                }
            };

        /// <summary>
        /// Uses the captured grid, so it is only valid after Initialize. Null cells are skipped.
        /// </summary>
        public void SetFontSize(int size)
        {
            for (byte y = 0; y < layout.Length; y++)
            {
                for (byte x = 0; x < layout[y].Length; x++)
                {
                    if (layout[y][x])
                        layout[y][x].FontSize = size;
                }
            }
        }


        private void LayoutLabel(UIRect label, byte x, byte y)
        {
            label.Size = new Vector2(ColumnPercentileWidths[x] * Width, labelHeight);
            // The left edge is the sum of the fractions of the earlier columns. Column 2 at a
            // width of 1000 starts at (0.35+0.18)*1000 = 530.
            label.Left = ColumnPercentileWidths.Take(x).Sum() * Width;
            label.Top = y * labelHeight;
        }

        /// <summary>
        /// Hides all fourteen caption and value labels when the flag is true, and shows them again
        /// when it is false. Calling it with no argument hides them.
        /// </summary>
        public virtual void ShowEmpty(bool showEmpty = true)
        {
            manufactureLabel.Hidden = showEmpty;
            manufactureValueLabel.Hidden = showEmpty;

            sensorLocationLabel.Hidden = showEmpty;
            sensorLocationValueLabel.Hidden = showEmpty;

            firmwareLabel.Hidden = showEmpty;
            firmwareValueLabel.Hidden = showEmpty;
            softwareLabel.Hidden = showEmpty;
            softwareValueLabel.Hidden = showEmpty;
            hardwareLabel.Hidden = showEmpty;
            hardwareValueLabel.Hidden = showEmpty;
            serialLabel.Hidden = showEmpty;
            serialValueLabel.Hidden = showEmpty;
            modelLabel.Hidden = showEmpty;
            modelValueLabel.Hidden = showEmpty;
        }

        /// <summary>
        /// Empties only the value labels by passing null to each setter. The caption text is left
        /// as it is.
        /// </summary>
        public void Clear()
        {
            SetManufacturer(null);
            SetFwRevision(null);
            SetSwRevision(null);
            SetHwRevision(null);
            SetSerial(null);
            SetModel(null);
            SetLocation(null);
        }

        /// <summary>
        /// Null is shown as empty text. The same holds for every setter below.
        /// </summary>
        public void SetManufacturer(string value)
        {
            manufactureValueLabel.Text = value ?? string.Empty;
        }

        public void SetFwRevision(string value)
        {
            firmwareValueLabel.Text = value ?? string.Empty;
        }

        public void SetSwRevision(string value)
        {
            softwareValueLabel.Text = value ?? string.Empty;
        }

        public void SetHwRevision(string value)
        {
            hardwareValueLabel.Text = value ?? string.Empty;
        }

        public void SetSerial(string value)
        {
            serialValueLabel.Text = value ?? string.Empty;
        }

        public void SetModel(string value)
        {
            modelValueLabel.Text = value ?? string.Empty;
        }

        public void SetLocation(string value)
        {
            sensorLocationValueLabel.Text = value ?? string.Empty;
        }
    }
}
