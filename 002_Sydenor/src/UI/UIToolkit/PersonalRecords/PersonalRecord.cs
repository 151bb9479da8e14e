/*
 * Fills a personal-record card from one PersonalRecordItem: a localized period heading, the record
 * name, the value formatted in the current unit system, and an icon image. Callers can await
 * LoadComplete, which finishes when the image reports it has loaded, or right away when there is
 * no icon URL.
 */
using System;
using System.Threading.Tasks;
using Sydenor.Backend.PersonalRecords.Model;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.PersonalRecords
{
    public class PersonalRecord : UitkTemplateScript
    {
        public Task<bool> LoadComplete => loadComplete.Task;

        /// <summary>
        /// Only ever completed with true. TrySetResult lets both the image event and the no-URL
        /// path finish it without throwing on a second call.
        /// </summary>
        private readonly TaskCompletionSource<bool> loadComplete = new();

        public PersonalRecord(VisualElement root, PersonalRecordItem data) : base(root)
        {
            var categoryLabel = root.AssertQ<Label>("CategoryLabel");
            var typeLabel = root.AssertQ<Label>("TypeLabel");
            var valueLabel = root.AssertQ<Label>("ValueLabel");
            var image = root.AssertQ<RemoteImage>("Image");
            var sunbeams = root.AssertQ<VisualElement>("Sunbeams");

            Spinner.Spin(sunbeams, 15f);

            categoryLabel.text = I18n.Get(data.Period == PersonalRecordPeriod.AllTime ? "PersonalRecordScreenAllTime" : "PersonalRecordScreen30Days").ToUpper();
            typeLabel.text = data.RootName;
            valueLabel.text = PersonalRecordsHelper.FormatQuantity(data.Value, data.Type, UnitSystem);
            
            // The spinning sunbeams show only for all-time records; 30-day records hide them.
            sunbeams.SetDisplay(data.Period == PersonalRecordPeriod.AllTime);

            image.ImageLoaded += () => loadComplete.TrySetResult(true);
            var url = data.IconUri?.AbsoluteUri;
            image.Url = url;
            if (string.IsNullOrEmpty(url))
                loadComplete.TrySetResult(true);
        }
    }
}
