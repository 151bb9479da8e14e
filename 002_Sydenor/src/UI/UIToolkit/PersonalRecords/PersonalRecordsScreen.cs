/*
 * Builds one card per personal record from the record template inside RecordsContainer, and keeps
 * a PersonalRecord for each card. LoadViews must run before SetData, because SetData fills the
 * container that LoadViews looks up. The close button and Escape both close the screen.
 */
using System.Collections.Generic;
using Sydenor.Backend.PersonalRecords.Model;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.PersonalRecords
{
    /// <summary>
    /// Shows the personal records of a finished ride, one card each.
    /// </summary>
    public class PersonalRecordsScreen : UitkScreen
    {
        public override string AnalyticName => "activity-summary/personal-records";

        [SerializeField] private VisualTreeAsset recordTemplate;

        private VisualElement recordsContainer;
        /// <summary>
        /// Holds one PersonalRecord per card, in the same order as the cards in recordsContainer.
        /// Both are cleared together so they never go out of step.
        /// </summary>
        private readonly List<PersonalRecord> records = new();

        protected override void LoadViews()
        {
            base.LoadViews();
            recordsContainer = root.AssertQ("RecordsContainer");
            root.AssertQ<Button>("CloseButton").Clicked(Close);
        }

        public void SetData(IReadOnlyList<PersonalRecordItem> data)
        {
            recordsContainer.Clear();
            records.Clear();
            // Null data is treated as an empty list, so the screen is left with no cards rather
            // than throwing.
            foreach (var item in data ?? new List<PersonalRecordItem>())
            {
                VisualElement card = recordTemplate.Instantiate();
                recordsContainer.Add(card);
                records.Add(new PersonalRecord(card, item));
            }

            // Runs after the cards change, so the newly added cards are part of the screen's next
            // scan.
            ReScan();
        }

        public override void OnEscape() => Close();
    }
}
