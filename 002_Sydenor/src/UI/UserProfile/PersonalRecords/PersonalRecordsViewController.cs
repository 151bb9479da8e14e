/*
 * Loads the user's personal records once on Start, groups them by record type into Data, and asks
 * the PersonalRecordsView on the same object to rebuild. Its services are resolved from the IoC
 * container in Awake. UnitSystem is read from the current user on every access.
 */
using System.Collections.Generic;
using Sydenor.Backend.PersonalRecords;
using Sydenor.Backend.PersonalRecords.Model;
using Sydenor.Backend.User;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.UserProfile.PersonalRecords
{
    public class PersonalRecordsViewController : ViewController
    {
        public readonly Dictionary<PersonalRecordType, List<PersonalRecordItem>> Data = new Dictionary<PersonalRecordType, List<PersonalRecordItem>>();

        private IPersonalRecordsManager personalRecordsManager;
        private PersonalRecordsView view;
        private IUserProfileManager userProfileManager;

        public UnitSystem UnitSystem => userProfileManager.GetUser().UnitSystem;

        protected override void Awake()
        {
            base.Awake();

            personalRecordsManager = Caliburn.Micro.IoC.Get<IPersonalRecordsManager>();
            userProfileManager = Caliburn.Micro.IoC.Get<IUserProfileManager>();

            view = GetComponent<PersonalRecordsView>();
        }

        protected override void Start()
        {
            base.Start();

            LoadData();
        }

        // ReSharper disable Unity.PerformanceAnalysis
        private async void LoadData()
        {
            var records = await personalRecordsManager.GetPersonalRecordsAsync();

            // The component may be destroyed while the load is awaited. In that case the results
            // are dropped and the view is left untouched.
            if (IsDestroyed)
            {
                return;
            }

            // Items are appended to their type's list in the order the manager returned them.
            foreach (var item in records)
            {
                if (!Data.ContainsKey(item.Type))
                {
                    Data.Add(item.Type, new List<PersonalRecordItem>());
                }

                Data[item.Type].Add(item);
            }

            // Repopulate turns the grouped data into rows and updates the view height.
            view.Repopulate();
        }
    }
}
