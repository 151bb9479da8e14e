/*
 * Input field with the Design3 workout look: canvas background, large bold left-aligned text, a
 * muted placeholder, a fixed 88-pixel height, and a border shown only while the field is selected.
 */
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Common
{
    public class UIWorkoutInputField : UIInputField
    {
        public static readonly UnityEngine.Color DefaultBorderColor = Colors.Design3.Border.Secondary;
        /// <summary>
        /// Not used within this class; BorderColor starts at DefaultBorderColor.
        /// </summary>
        public static readonly UnityEngine.Color ErrorBorderColor = Colors.Design3.NonContextual.CrimsonRed.Default;
        
        private const float DefaultHeight = 88;

        protected override void Initialize()
        {
            base.Initialize();
            BackgroundColor = Colors.Design3.Background.Canvas;
            CaretWidth = 1;

            LabelFactory.Design3.Style(Label, LabelStyles.Text32ExtraBold, Colors.Design3.Text.Default);
            Label.Alignment = TextAnchor.MiddleLeft;

            LabelFactory.Design3.Style(Placeholder, LabelStyles.Text32ExtraBold, Colors.Design3.Text.Muted);
            Placeholder.Alignment = TextAnchor.MiddleLeft;

            Insets = new Insets(40, 26, 40, 26);
            BorderColor = DefaultBorderColor;
            // The border color is set once; selection only toggles the border width, 2 when
            // focused and 0 otherwise.
            OnSelected.AddListener(_ => { BorderWidth = 2f; });
            OnDeselected.AddListener(_ => { BorderWidth = 0f; });

            Height = DefaultHeight;
        }
    }
}
