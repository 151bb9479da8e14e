/*
 * A 124 by 180 clear button tile for one remembered user. It shows an 88 by 88 avatar, a name
 * label under it and a small remove button at the avatar's top-right corner. Set fills in the data
 * and wires the remove button to pass FirebaseUid to the given callback, while LayoutChildren
 * positions the parts.
 */
using PeldaRia.UI;
using PeldaRia.UI.Util;
using Sydenor.UI.Common.Avatar;
using UnityEngine;
using static UnityEngine.Resources;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using ButtonStyle = Sydenor.UI.Common.Factories.ButtonStyle;
using Sydenor.UI.Common.Consts;

namespace Sydenor.UI.Login.User
{
    public class UserListViewItem : UIButton
    {
        public UIButton RemoveButton { get; set; }
        public string FirebaseUid { get; private set; }
        public const float DefaultWidth = 124;
        public const float DefaultHeight = 180;


        private AvatarView avatar;
        private UILabel userNameLabel;

        protected override void Initialize()
        {
            base.Initialize();
            BackgroundColor = Colors.Clear;

            avatar = UIRect.Create<AvatarView>(transform);
            avatar.AllowsMouseOver = true;
            avatar.Size = new Vector2(88, 88);

            // The remove button is Small on mobile and Mini elsewhere.
            RemoveButton = ButtonFactory.CreateTransparent(transform, null, Load<Sprite>("Images/Icons/close-mini"), Platform.IsMobile ? ButtonSize.Small : ButtonSize.Mini, ButtonStyle.Round);
            RemoveButton.Image.Size = new Vector2(9, 9);
            RemoveButton.BackgroundColor = Colors.Design3.Background.Inset;
            RemoveButton.Image.Color = Colors.White;

            userNameLabel = LabelFactory.Design3.Create(transform, "userNameLabel", LabelStyles.Text20Bold, Colors.White);
            userNameLabel.Alignment = TextAnchor.UpperCenter;
            // Auto-sizing shrinks long names from the Text20Bold font size down to the Text16Bold
            // size.
            userNameLabel.EnableAutoSizing = true;
            userNameLabel.FontSizeMin = LabelStyles.Text16Bold.FontSize;
            userNameLabel.FontSizeMax = LabelStyles.Text20Bold.FontSize;

            Size = new Vector2(DefaultWidth, DefaultHeight);
            SetCornerRadius(16);
        }

        public void Set(string firebaseUid, string userName, string avatarUrl, Color avatarBackgroundColor, System.Action<string> removeButtonClickedAction)
        {
            FirebaseUid = firebaseUid;
            userNameLabel.Text = userName;
            avatar.Url = avatarUrl;
            avatar.BorderColor = avatarBackgroundColor;
            avatar.BackgroundColor = avatarBackgroundColor;

            // The delegate reads FirebaseUid when the button is clicked, not when the listener is
            // added.
            RemoveButton.OnClick.AddListener(delegate { removeButtonClickedAction.Invoke(FirebaseUid); });
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            avatar.Layout(.5f, 0, .5f, 0, 0, 6, 0);

            RemoveButton.Top = 0;
            // The right edge sits 6 past the avatar's right edge, so the button overlaps the
            // avatar's corner.
            RemoveButton.Right = avatar.Right + 6;

            // Text is trimmed to the 124 default width. The label is then stretched to the item
            // width, centered on the avatar and placed 16 below it.
            userNameLabel.TrimSize(DefaultWidth);
            userNameLabel.CenterX = avatar.CenterX;
            userNameLabel.Width = Width;
            userNameLabel.Top = avatar.Bottom + 16;
        }
    }
}
