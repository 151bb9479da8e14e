/*
 * Builds a split button 112 pixels high: a jumbo main button, a 2-pixel separator, and an options
 * button pinned to the right edge. The outer button's own Selectable and Image are turned off, so
 * the outer button itself neither takes input nor draws its image. Subclasses override
 * UpdateContent to change the main button's content. It runs before every size calculation and
 * layout, so measurements see the current content.
 */
using System;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Content.ContainerViews.DetailPage.Widgets {
    public class MainDetailButton : SimpleButton {
        
        private const float SeparatorWidth = 2f;
        private const float DropdownIconLeftInset = 24f;
        private const float DropdownIconRightInset = 36f;
        
        private readonly Color separatorColor = new Color(0.06f, 0.05f, 0.06f, 0.58f);

        public SimpleButton MainButton { get; private set; }

        public SimpleButton OptionsButton { get; private set; }

        private UIView separator;

        public Action MainAction;
        public Action ShowOptions;

        #region View lifecycle
        protected override void Initialize()
        {
            base.Initialize();
            GetComponent<UnityEngine.UI.Selectable>().enabled = false;
            GetComponent<UnityEngine.UI.Image>().enabled = false;
            Height = 112;
            Image.Active = false;
            MainButton = ButtonFactory.Design3.Create(transform, "MainButton", ButtonStyles.Accent.Jumbo, action:MainButtonClicked);
            // These corner values are the complement of OptionsButton's, so the pair reads as one
            // rounded shape; 56 is half the 112 height.
            MainButton.CornerRadius = new Vector4(56, 0, 0 , 56);
            UpdateContent();
            

            OptionsButton = ButtonFactory.Design3.Create(transform, "OptionsButton", ButtonStyles.Accent.Jumbo, icon: Resources.Load<Sprite>("Images/Design3/icon-options"));
            OptionsButton.CornerRadius = new Vector4(0, 56, 56, 0);
            OptionsButton.LeftInset = DropdownIconLeftInset;
            OptionsButton.RightInset = DropdownIconRightInset;
            // The lambda reads ShowOptions at click time, so the handler can be assigned after
            // initialization.
            OptionsButton.Action += () => ShowOptions?.Invoke();
            OptionsButton.Image.Size = new Vector2(2 * ButtonStyles.Accent.Jumbo.IconSize, ButtonStyles.Accent.Jumbo.IconSize);

            separator = UIRect.Create<UIView>(transform, "separator");
            separator.BackgroundColor = separatorColor;
        }
        #endregion
        
        #region Helpers

        protected virtual void UpdateContent() {
        }
        
        protected virtual void MainButtonClicked() {
            MainAction?.Invoke();
        }
        
        #endregion

        #region Layouting
        public override void SetPreferredSize()
        {
            UpdateContent();
            MainButton.SetPreferredSize();
            OptionsButton.SetPreferredSize();
            // Example: a 300-pixel main button, a 100-pixel options button and a 2-pixel separator
            // give a width of 402.
            Width = MainButton.Width + OptionsButton.Width + separator.Width;
            Height = 112;
            NeedsLayoutChildren = true;
        }
        
        protected override void LayoutChildren()
        {
            UpdateContent();
            base.LayoutChildren();
            MainButton.SetPreferredSize();
            // The main button starts at the left edge, and the separator is placed directly after
            // it.
            MainButton.Position = Vector2.zero;
            
            separator.Width = SeparatorWidth;
            separator.Height = Height;
            separator.Left = MainButton.Right;
            separator.Top = 0;
            
            OptionsButton.SetPreferredSize();
            OptionsButton.Right = Width;
            OptionsButton.Top = 0;
        }
        #endregion
    }
}
