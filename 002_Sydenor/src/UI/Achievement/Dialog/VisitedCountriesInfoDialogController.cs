/*
 * Loads the user's visited countries for the VisitedCountriesInfoDialog on the same GameObject.
 * Start runs the first load, and the dialog's retry calls LoadCountries again. Each load hides the
 * error, shows the loading view, awaits CareerManager and passes the list to SetData.
 */
using Caliburn.Micro;
using Sydenor.Backend.Achievement.Model;
using Sydenor.Backend.Career;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.Achievement.Dialog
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
            // The dialog can be destroyed while the request runs; returning here avoids touching
            // destroyed views.
            if (IsDestroyed)
            {
                return;                
            }
            
            view.SetData(countries);
        }
    }
}
