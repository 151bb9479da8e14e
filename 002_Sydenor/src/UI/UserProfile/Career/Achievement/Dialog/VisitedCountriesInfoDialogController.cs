/*
 * Loads the visited-country list for the dialog on the same object and passes the result to it.
 * Start triggers the first load, and the dialog's retry calls LoadCountries again. Each load hides
 * the error, shows the loading view, awaits the career manager, then hands the result to SetData,
 * which hides the loading view and shows either the rows or the error.
 */
using System;
using Sydenor.Backend.Career;
using PeldaRia.UI.Controller;
using Caliburn.Micro;
using Sydenor.Backend.Career.Model;
using UnityEngine;

namespace Sydenor.UI.UserProfile.Career.Achievement.Dialog
{
    public class VisitedCountriesInfoDialogController : ViewController
    {
        private VisitedCountriesInfoDialog view;
        private CareerManager careerManager;

        protected override void Awake()
        {
            base.Awake();

            view = GetComponent<VisitedCountriesInfoDialog>();
            careerManager = IoC.Get<CareerManager>();
        }

        protected override void Start()
        {
            base.Start();
            LoadCountries();
        }

        public async void LoadCountries()
        {
            view.ToggleErrorView(false);
            view.ToggleLoadingView(true);

            var countries = await careerManager.LoadUserVisitedCountriesAsync();

            // The component may be destroyed while the request is pending, and then the result is
            // dropped instead of touching the dialog.
            if (IsDestroyed)
                return;
            
            view.SetData(countries);
        }
    }
}
