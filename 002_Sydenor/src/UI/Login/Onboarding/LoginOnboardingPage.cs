/*
 * Shows one full-screen onboarding page: a background texture behind a page image, with a title
 * and a muted subtitle stacked on the right. Initialize builds the children once, and SetData
 * fills them and flags a relayout. LayoutChildren then sizes the image to the page height and
 * vertically centres the two labels as one block.
 */
using PeldaRia.UI;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using UnityEngine;

namespace Sydenor.UI.Login.Onboarding
{
    public class LoginOnboardingPage : UIView
    {
        /// <summary>
        /// Stays null when a subclass overrides CreateBackgroundImage without creating it, which is
        /// why LayoutChildren checks it.
        /// </summary>
        private UIRawImage backgroundImage;
        protected UIRawImage image;
        private UILabel titleLabel;
        private UILabel subTitleLabel;
    
        private const string BackgroundImagePath = "Images/Design3/background";
      
        protected override void Initialize()
        {
            base.Initialize();
            
            // Created before the page image, and CreateBackgroundImage also moves it to first
            // sibling, so under Unity UI ordering it renders behind every other child.
            CreateBackgroundImage();
            // The page image takes the page view's own name.
            image = Create<UIRawImage>(transform, name);

            titleLabel = LabelFactory.Design3.Create(
                transform,
                "titleLabel", 
                LabelStyles.Display72, 
                Color.white
                );
            titleLabel.Alignment = TextAnchor.MiddleLeft;
            
            subTitleLabel = LabelFactory.Design3.Create(
                transform,
                "subTitleLabel", 
                LabelStyles.Text32Bold,
                Colors.Design3.Text.Muted
            );
            subTitleLabel.Alignment = TextAnchor.MiddleLeft;
        }
        
        public void SetData(string imagePath, string title, string subTitle)
        {
            // Resources.Load returns null for a path not found under a Resources folder, which
            // leaves the image without a texture.
            image.Texture = Resources.Load<Texture>(imagePath);
            titleLabel.Text = title;
            subTitleLabel.Text = subTitle;
            
            // Label sizes change with their text, so positions are recomputed on the next layout
            // pass.
            NeedsLayoutChildren = true;
        }
                
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            Size = new Vector2(Width, Height);
            if (backgroundImage != null)
            {
                backgroundImage.Size = Size;
                backgroundImage.Position = Vector2.zero;
            }
            

            // The image's height matches the page and its width follows the texture's aspect
            // ratio; it is pinned to the view origin.
            image.SetHeightPreserveAspect(Height);
            image.Position = Vector2.zero;
            
            
            // Both labels wrap within 696 wide, so the text column keeps one width while its right
            // edge sits 168 in from the view's edge.
            subTitleLabel.TrimSize(696f);
            titleLabel.TrimSize(696f);
            
            // Centres title, a 32 gap and subtitle as one block: Height 1080, title 100 and
            // subtitle 80 give Top = (1080 - 212) / 2 = 434, and then subtitle Top = 434 + 100 +
            // 32 = 566.
            titleLabel.Top = (Height - (titleLabel.Height + subTitleLabel.Height + 32f))/2;
            titleLabel.Right = Width - 168f;

            // The subtitle takes the title's Left, so both labels share a left edge even when
            // their widths differ.
            subTitleLabel.Left = titleLabel.Left;
            subTitleLabel.Top = titleLabel.Bottom + 32f;
        }
        
        protected virtual void CreateBackgroundImage()
        {
            backgroundImage = Create<UIRawImage>(transform, "backgroundImage");
            backgroundImage.Texture = Resources.Load<Texture>(BackgroundImagePath);
            backgroundImage.SetAsFirstSibling();
        }
    }
}
