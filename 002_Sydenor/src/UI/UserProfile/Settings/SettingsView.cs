/*
 * Builds the personal-data section: a title, a separator, and six SettingsItem rows stacked below
 * them. The setter methods turn profile values into row text, formatting the date, gender, weight
 * and height for display. Awake attaches a SettingsViewController, which calls those setters.
 * SetupNavigation links the rows vertically, and also links the edit and save controls of the FTP,
 * weight and gender rows. SetPreferredHeight sizes the view from the rows' heights plus a fixed
 * top allowance.
 */
using System;
using Sydenor.Backend.Career;
using Sydenor.Backend.Translation;
using Sydenor.Backend.User;
using Sydenor.Backend.Utils;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using static Sydenor.UI.Common.Navigation.Node;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using UnityEngine.UI;

namespace Sydenor.UI.UserProfile.Settings
{
    public class SettingsView : UIView
    {
        private const float ReferenceWidth = 976f;
        /// <summary>
        /// Space reserved above the rows in SetPreferredHeight for the title and separator.
        /// </summary>
        private const float SettingsItemsTop = 104;

        public SettingsItem FtpItem { get; private set; }
        public SettingsItem WeightItem { get; private set; }
        public SettingsGenderItem GenderItem { get; private set; }

        private UILabel titleLabel;

        private UIView separatorView;
      
        /// <summary>
        /// The order of this list is the on-screen top-to-bottom order used by LayoutChildren and
        /// SetPreferredHeight. It differs from the order in which the rows are created.
        /// </summary>
        private System.Collections.Generic.List<SettingsItem> settingsItems;
        
        private SettingsItem usernameItem;
        private SettingsItem dateOfBirthItem;
        private SettingsItem heightItem;
        
        protected override void Awake()
        {
            base.Awake();
            this.AddComponent<SettingsViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            titleLabel = LabelFactory.Design3.Create(transform, "titleLabel", LabelStyles.Uppercase24, Colors.Design3.Text.Default, I18n.Other.Get("personalData", true));
            
            separatorView = Create<UIView>(transform);
            separatorView.name = "separatorView";
            separatorView.Height = 2;
            separatorView.BackgroundColor = Colors.Design3.Border.Secondary;

            usernameItem = CreateSettingsItem(I18n.Other.Get("profileUsername", true));
            usernameItem.name = "usernameItem";
            
            dateOfBirthItem = CreateSettingsItem(I18n.Other.Get("profileDateOfBirth", true));
            dateOfBirthItem.name = "dateOfBirthItem";
            
            GenderItem = CreateGenderSettingsItem(I18n.Other.Get("profileGender", true));
            GenderItem.name = "GenderItem";
            
            WeightItem = CreateSettingsItem(I18n.Other.Get("profileWeight", true));
            WeightItem.name = "WeightItem";

            heightItem = CreateSettingsItem(I18n.Other.Get("profileHeight", true));
            heightItem.name = "heightItem";

            FtpItem = CreateSettingsItem(I18n.Other.Get("profileFtp", true));
            FtpItem.name = "FtpItem";
            
            settingsItems = new System.Collections.Generic.List<SettingsItem>
            {
                FtpItem,
                WeightItem,
                GenderItem,
                dateOfBirthItem,
                heightItem,
                usernameItem
            };
            
            Width = ReferenceWidth;
            // Example: six rows at their 104 reference height give 104 + 6 × 104 = 728.
            SetPreferredHeight();
        }

        public void SetUserName(string username)
        {
            usernameItem.SetValue(username);
        }

        public void SetDateOfBirth(DateTime date)
        {
            // A default date means the birth date is unset. The controller passes
            // DateTime.MinValue for a missing date, and that value equals default.
            if (date != default)
            {
                dateOfBirthItem.SetValue(CareerHelper.FormatDate(date));
            }
            else
            {
                dateOfBirthItem.SetValue(I18n.Other.Get("profileDateOfBirthNotSet", true));
            }
        }

        public void SetGender(UserGender gender)
        {
            // Any gender other than Male or Female is shown as "-".
            var genderText = "-";
            switch (gender)
            {
                case UserGender.Male:
                    genderText = I18n.Other.Get("userProfileGenderMale", true);
                    break;
                case UserGender.Female:
                    genderText = I18n.Other.Get("userProfileGenderFemale", true);
                    break;
            }
            GenderItem.SetValue(genderText);
        }
        
        public void SetWeight(double kilograms, UnitSystem unitSystem)
        {
            var weightText = Units.FormatWeight(kilograms, unitSystem); 
            WeightItem.SetValue(weightText);
        }

        public void SetHeight(double centimeters, UnitSystem unitSystem)
        {
            // Height is stored in centimetres but formatted from metres, so 180 becomes 1.8 before
            // Units.FormatHeight applies the unit system.
            var converted = UnitConverter.ConvertLength(centimeters, Unit.Centimeter, Unit.Meter);
            var text = Units.FormatHeight(converted, unitSystem);
            heightItem.SetValue(text);
        }

        public void SetFtp(int ftp)
        {
            FtpItem.SetValue(ftp.ToString());
        }

        public void SetPreferredHeight()
        {
            float prefHeight = SettingsItemsTop;
            foreach (SettingsItem item in settingsItems)
            {
                prefHeight += item.Height;
            }

            Height = prefHeight;
        }

        private SettingsItem CreateSettingsItem(string title)
        {
            // Each row is created under this view's transform, which makes it a child that
            // LayoutChildren positions.
            var item = Create<SettingsItem>(transform, "item");
            item.SetTitle(title);

            return item;
        }
        
        private SettingsGenderItem CreateGenderSettingsItem(string title)
        {
            var item = Create<SettingsGenderItem>(transform, "item");
            item.SetTitle(title);

            return item;
        }

        public NavBox GetBorderNodes(UINavigation navigation)
        {
            // Only the FTP row, the topmost one, is exposed as the section's border node for
            // navigation coming from outside.
            return new NavBox(navigation.Add(FtpItem.ButtonComponent));
        }
        
        public void SetupNavigation(UINavigation navigation, Node up, Node down, Node left)
        {
            var usernameNode = navigation.Add(usernameItem.ButtonComponent);
            var dobNode = navigation.Add(dateOfBirthItem.ButtonComponent);
            var genderNode = navigation.Add(GenderItem.ButtonComponent);
            var weightNode = navigation.Add(WeightItem.ButtonComponent);
            var heightNode = navigation.Add(heightItem.ButtonComponent);
            var ftpNode = navigation.Add(FtpItem.ButtonComponent);
            var weightEditNode = navigation.Add(WeightItem.EditField.InputFieldComponent);
            var weightSaveNode = navigation.Add(WeightItem.SaveButton.ButtonComponent);
            var ftpEditNode = navigation.Add(FtpItem.EditField.InputFieldComponent);
            var ftpSaveNode = navigation.Add(FtpItem.SaveButton.ButtonComponent);
            var genderDropdownNode = navigation.Add(GenderItem.Dropdown.ButtonComponent);
            var genderSaveNode = navigation.Add(GenderItem.SaveButton.ButtonComponent);

            // The weight and FTP edit controls point Up and Down to neighbouring rows rather than
            // to each other, so leaving an open editor moves focus to another row. Each control's
            // Left/Right pairs it with its own save button.
            weightEditNode.Down(genderNode).Up(ftpNode).Right(weightSaveNode);
            weightSaveNode.Down(genderNode).Up(ftpNode).Left(weightEditNode);
            // The FTP editor belongs to the top row, so its Up goes to the external node passed
            // in.
            ftpEditNode.Down(weightNode).Up(up).Right(ftpSaveNode);
            ftpSaveNode.Down(weightNode).Up(up).Left(ftpEditNode);
            genderDropdownNode.Up(weightNode).Right(genderSaveNode).Down(dobNode);
            genderSaveNode.Up(weightNode).Left(genderDropdownNode);

            // The rows chain in display order: FTP, weight, gender, date of birth, height,
            // username. Each row's Left goes to the external node, and the username row at the
            // bottom has no Down link.
            ftpNode.Left(left).Down(weightNode).Up(up);
            weightNode.Left(left).Down(genderNode).Up(ftpNode);
            genderNode.Left(left).Down(dobNode).Up(weightNode);
            dobNode.Left(left).Up(genderNode).Down(heightNode);
            heightNode.Left(left).Down(usernameNode).Up(dobNode);
            usernameNode.Left(left).Up(heightNode);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            titleLabel.TrimSize();
            titleLabel.Width = Width;

            separatorView.Width = Width;
            // The rows start at the separator's bottom edge, and each row's Top is the previous
            // row's Bottom.
            separatorView.Top = titleLabel.Bottom + 40f;

            float itemPosY = separatorView.Bottom;
            foreach (SettingsItem item in settingsItems)
            {
                item.Width = Width;
                item.Top = itemPosY;
                itemPosY = item.Bottom;
            }
        }
    }
}
