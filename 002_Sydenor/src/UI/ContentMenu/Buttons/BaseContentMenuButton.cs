/*
 * Shared base for content menu buttons: it holds a screen address, a menu order and a selected
 * flag, and switches label and icon colors between default and hover tints. Initialize subscribes
 * HoverChanged to hover state events and adds a mouse-over pointer. Start then calls
 * HoverChanged(false) so the first frame shows the default colors. Setting Selected runs
 * SelectionChanged only on a real change, and while the button is selected, hover events leave the
 * colors alone.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Navigation;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.ContentMenu.Buttons
{
    public abstract class BaseContentMenuButton : SimpleButton, INavigationTargetView
    {
        private bool isSelected;
        
        protected virtual Color DefaultTextColor => Colors.Design3.Button.Accent.Text.Inactive;
        protected virtual Color DefaultIconColor => Colors.Design3.Button.Accent.Icon.Inactive;
        protected virtual Color HoverTextColor => Colors.Design3.Text.Default;
        protected virtual Color HoverIconColor => Colors.Design3.Text.Default;
        protected virtual Color SelectTextColor => Colors.Design3.Text.Default;
        protected virtual Color SelectBackgroundColor => Colors.Design3.Text.Default;

        public virtual float PreferredHeight => 90;
        
        public IScreenAddress Address { get; set; }
        
        protected UIView SelectionView { get; set; }
        
        public ContentMenuOrder Order { get; set; }

        /// <summary>
        /// Subclasses point navigation at an inner view, such as the selection view, instead of the
        /// whole button.
        /// </summary>
        public virtual UIView NavigationTarget => this;
        
        public bool Selected
        {
            get => isSelected;
            set
            {
                // Setting the same value again returns here, so SelectionChanged and its
                // recoloring are not rerun.
                if(isSelected == value)
                {
                    return;
                }

                isSelected = value;
                SelectionChanged();
            }
        }

        protected override void Initialize()
        {
            base.Initialize();
            
            this.HoverColors(true).OnHoverStateChanged += HoverChanged;
            BackgroundColor = Colors.Clear;

            AddComponent<MouseOverPointer>();
        }

        protected override void Start()
        {
            base.Start();
            HoverChanged(false);
        }

        protected virtual void SelectionChanged()
        {
        }

        public virtual void HoverChanged(bool hoverActive)
        {
            // A selected button keeps the colors that SelectionChanged gave it in subclasses.
            if (Selected)
            {
                return;
            }

            if (label != null)
            {
                Label.Color = hoverActive ? HoverTextColor : DefaultTextColor;
            }
            if(HasImage)
            {
                Image.Color = hoverActive ? HoverIconColor : DefaultIconColor;
            }
        }
    }
}
