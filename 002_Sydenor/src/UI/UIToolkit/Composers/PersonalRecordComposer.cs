/*
 * Builds a personal-record share image over a remote route preview: the first record fills the
 * main box, up to three more fill the secondary boxes, and unused boxes are hidden. The background
 * and each box's badge register a load wait before their URLs are set. When every load finishes
 * within five seconds, the base Compose captures the panel. Otherwise, or when input is empty, the
 * panel closes and null is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Sydenor.Backend.PersonalRecords.Model;
using Sydenor.UI.Common;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.UI.Controller;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Composers
{
    public class PersonalRecordComposer : UitkComposer
    {
        private const int LoadTimeoutMilliseconds = 5000;

        private VisualElement background;
        private RemoteImage backgroundImage;
        private VisualElement mainBox;
        private VisualElement[] secondaryBoxes;

        public override void Init()
        {
            base.Init();
            background = root.AssertQ("Background");
            backgroundImage = background.Q<RemoteImage>("BackgroundImage");
            mainBox = root.AssertQ("MainBox");
            // Children of SecondaryBoxes are taken in document order, and record i+1 is later
            // placed in box i.
            secondaryBoxes = root.AssertQ("SecondaryBoxes").Children().ToArray();
        }

        public async Task<Texture2D> CreateImage(string routePreviewImageUrl, IReadOnlyList<PersonalRecordItem> records)
        {
            if (records == null || records.Count < 1 || string.IsNullOrEmpty(routePreviewImageUrl))
            {
                Close();
                return null;
            }

            // One record goes to the main box and the rest go to secondary boxes, capped at three:
            // 5 records give Min(3, 4) = 3, while 2 records give 1 and hide every box after the
            // first.
            var numberOfSecondaryBoxes = Math.Min(3, records.Count - 1);
            secondaryBoxes.Skip(numberOfSecondaryBoxes).ForEach(x => x.SetDisplay(false));

            var tasks = new List<Task<bool>> { WaitForImageLoad(backgroundImage), SetUpRecord(mainBox, records[0])};
            for (var i = 0; i < numberOfSecondaryBoxes; i++)
            {
                tasks.Add(SetUpRecord(secondaryBoxes[i], records[i + 1]));
            }

            // The Url is set only after WaitForImageLoad has subscribed, so the background's load
            // event cannot be missed.
            backgroundImage.Url = routePreviewImageUrl;

            var imageLoadingTask = Task.WhenAll(tasks);
            if (await Task.WhenAny(imageLoadingTask, Task.Delay(LoadTimeoutMilliseconds)) == imageLoadingTask)
            {
                return await Compose();
            }

            log.Error("Image loading failed.");
            Close();
            return null;
        }

        private Task<bool> SetUpRecord(VisualElement box, PersonalRecordItem record)
        {
            var badge = box.AssertQ<RemoteImage>("BadgeImage");
            var type = box.AssertQ<Label>("TypeLabel");
            var name = box.AssertQ<Label>("NameLabel");
            var value = box.AssertQ<Label>("ValueLabel");

            // The wait is registered before badge.Url is assigned below, so a load triggered by
            // that assignment is still observed.
            var imageLoading = WaitForImageLoad(badge);
            type.text = record.Period.FormatPeriodType().ToUpper();
            name.text = record.RootName;
            value.text = PersonalRecordsHelper.FormatQuantity(record.Value, record.Type, UnitSystem);
            badge.Url = record.IconUri?.AbsoluteUri;

            return imageLoading;
        }
    }
}
