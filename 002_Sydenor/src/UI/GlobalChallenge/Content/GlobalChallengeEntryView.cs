/*
 * Shows one entry card with a title and description on the left and an image area on the right,
 * drawn over a blurred copy of the same image. Initialize builds the views with both images
 * transparent until their Loaded event turns them white. LayoutChildren places the text and image
 * area by percentages of the width. Set fills the text and images and requests a new layout. It
 * has two image modes: a Resources texture for description entries, or a URL loaded into both the
 * foreground and background images.
 */
using PeldaRia.UI;
using PeldaRia.Utils;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.GlobalChallenge.Content;
using UnityEngine;
using Sydenor.UI.Common;

namespace Sydenor.UI.GlobalChallenge.Content
{
    public class GlobalChallengeEntryView : UIView
    {
        private UILabel entryTitle;
        private UILabel entryDesc;
        /// <summary>
        /// The text width limit is 45% of the card width; the image area takes the right 30%.
        /// </summary>
        private float TrimSize => Width * 0.45f;
        
        private UIView imageRect;

        private float EntryImageWidth => Width * 0.3f;

        private UICachedRawImageView entryImage;
        private UICachedRawImageView backgroundImage;

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.Design3.Background.Default;
            
            imageRect = imageRect.Create(transform, "imageRect");
            
            imageRect.MaskChildren = true;
            
            backgroundImage = backgroundImage.Create(imageRect.transform, "backgroundImage");

            backgroundImage.Blurred = true;
            backgroundImage.Alpha = 0.48f;
            backgroundImage.Color = Colors.Clear;

            // Keeps the blurred image invisible until it has loaded, so nothing is drawn before
            // the texture arrives.
            backgroundImage.Loaded += () => backgroundImage.Color = Colors.White;
            
            entryImage = entryImage.Create(imageRect.transform, "entryImage");

            entryImage.FitIn = true;
            entryImage.Color = Colors.Clear;

            entryImage.Loaded += () => entryImage.Color = Colors.White;

            entryTitle = LabelFactory.Design3.Create(transform,
                            "entryTitle",
                            LabelStyles.Display48,
                            Colors.Design3.Text.Default);

            entryDesc = LabelFactory.Design3.Create(transform,
                            "entryDesc",
                            LabelStyles.Text20Bold,
                            Colors.Design3.Text.Muted);

            // Adds a Unity Selectable so the card can take selection and navigation.
            this.AddComponent<UnityEngine.UI.Selectable>();
        }

        // layout
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            entryTitle.TrimSize(TrimSize);
            entryTitle.Top = 81;
            entryTitle.Left = 40;

            entryDesc.TrimSize(TrimSize);
            // Without a title the description is centred vertically: a 40-high description on a
            // 360-high card gets a top of 160.
            entryDesc.Top = entryTitle.Active 
                ? entryTitle.Bottom + 24 
                : (Height - entryDesc.Height) / 2;
            entryDesc.Left = entryTitle.Left;

            imageRect.Size = new Vector2(EntryImageWidth, 360);
            imageRect.Right = Width;
            imageRect.Top = 0f;

            entryImage.Size = imageRect.Size;
            entryImage.Position = Vector2.zero;

            // The background is twice the rect size and centred on it, and the rect masks its
            // children, so only the blurred middle shows. On a 1000-wide card the rect is 300 by
            // 360 and the background 600 by 720.
            backgroundImage.Size = imageRect.Size * 2;
            backgroundImage.Center = imageRect.Size / 2;
        }

        public void Set(string title, string desc, string imageUrl, EntryType type = EntryType.StageReward)
        {
            // A null or empty url leaves both images as they were.
            if (!imageUrl.IsNullOrEmpty())
            {
                if (type == EntryType.Description)
                {
                    entryTitle = LabelFactory.Design3.Create(transform,
                                    "entryTitle",
                                    LabelStyles.Text28ExtraBold,
                                    Colors.Design3.Text.Default);

                    entryDesc = LabelFactory.Design3.Create(transform,
                                    "entryDesc",
                                    LabelStyles.Text24Bold,
                                    Colors.Design3.Text.Muted);

                    entryImage.Url = null;
                    // For description entries the url is a Resources path. Url is cleared first,
                    // and the colour is set to white directly instead of waiting for Loaded.
                    entryImage.Texture = Resources.Load<Texture2D>(imageUrl);
                    entryImage.Color = Colors.White;
                }
                else
                {
                    entryImage.Url = imageUrl;
                    backgroundImage.Url = imageUrl;
                }
            }

            entryTitle.Text = title;
            // A null title hides the label, which makes LayoutChildren centre the description.
            entryTitle.Active = title != null;

            entryDesc.Text = desc;

            NeedsLayoutChildren = true;
        }

        public void SetPrefferedHeight()
        {
            // Matches the fixed 360 height of the image rect.
            Height = 360;
        }
    }
}
