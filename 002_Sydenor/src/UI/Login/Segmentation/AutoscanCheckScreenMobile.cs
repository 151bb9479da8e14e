/*
 * Lays out the mobile version of the trainer preparation screen: header and subtitle in a column
 * up to 400 wide on the left, vertically centred, with the smaller cards in a row to its right.
 */
using Sydenor.UI.Common.Styles;

namespace Sydenor.UI.Login.Segmentation
{
    public class AutoscanCheckScreenMobile : AutoscanCheckScreenBase
    {
        protected override LabelStyle TitleStyle() => LabelStyles.Display72;

        protected override LabelStyle SubtitleStyle() => LabelStyles.Text32Bold;
        protected override int CardWidth =>  344;
        protected override int CardHeight =>  368;
        protected override float TopMargin => 112f;
        protected override float SmallerSpacing => 16f;
        protected override float BiggerSpacing => 32f;

        protected override void GetRequirementCardPosition()
        {
            // Card 1 starts 60 above the header's top and 40 to the right of its right edge.
            RequirementCard1.Top = ConnectTrainerHeader.Top - 60;
            RequirementCard1.Left= ConnectTrainerHeader.Right + 40;
        }

        protected override float GetHeaderTrimSize() => 400f;
        
        protected override void GetConnectHeaderPosition()
        {
           ConnectTrainerHeader.Top =  (Height - (ConnectTrainerHeader.Height + ConnectTrainerCheckLabel.Height))/2;
           // Centres the header and the three cards with two 24 gaps: a 400 wide header plus 3 *
           // 344 + 48 = 1080 of cards gives Left = (1920 - 1480) / 2 = 220 on a 1920 wide screen.
           ConnectTrainerHeader.Left = (Width - (ConnectTrainerHeader.Width + CardWidth *3 + 2 * 24))/2;
        }

        protected override AutoscanCheckCardBase CreateCheckCard(string name)
            => Create<AutoscanCheckCardMobile>(transform, name);
    }
}
