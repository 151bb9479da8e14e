/*
 * Supplies the how-it-works dialog with its content. On wake it finds the challenge manager and
 * the sibling description screen, and builds a fixed list of three localized steps. LoadData later
 * fetches the challenge data and hands the description, logo URL and those steps to the screen.
 * LoadData depends on Awake having run, since it uses the manager, the screen and the step list
 * set there.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using Sydenor.UI.Common.Dialog;
using Sydenor.Backend.GlobalChallenge;
using Sydenor.Backend.GlobalChallenge.Model;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Translation;
using PeldaRia.Utils;

namespace Sydenor.UI.GlobalChallenge.Dialogs
{
    public class GlobalChallengeDescriptionController : OverlayScreenController
    {
        private const string Step1 = "Images/Design3/GlobalChallenge/Steps/step1";
        private const string Step2 = "Images/Design3/GlobalChallenge/Steps/step2";
        private const string Step3 = "Images/Design3/GlobalChallenge/Steps/step3";
        
        private GlobalChallengeManager globalChallengeManager;
        /// <summary>
        /// Filled once in Awake and passed to the screen on each load, so every reload shows the
        /// same three steps.
        /// </summary>
        private readonly List<StepEntry> steps = new List<StepEntry>();
        private GlobalChallengeDescriptionScreen screen;
       
        protected override void Awake()
        {
            base.Awake();
            globalChallengeManager = IoC.Get<GlobalChallengeManager>();
            screen = GetComponent<GlobalChallengeDescriptionScreen>();

            
            steps.Add(new StepEntry(I18n.Get("GlobalChallengeHowItWorksStep1Title"), I18n.Get("GlobalChallengeHowItWorksStep1Description"), Step1));
            steps.Add(new StepEntry(I18n.Get("GlobalChallengeHowItWorksStep2Title"), I18n.Get("GlobalChallengeHowItWorksStep2Description"), Step2));
            steps.Add(new StepEntry(I18n.Get("GlobalChallengeHowItWorksStep3Title"), I18n.Get("GlobalChallengeHowItWorksStep3Description"), Step3));
        }

        public async void LoadData()
        {
            GlobalChallengeData globalChallengeData = await globalChallengeManager.GetChallengeDataAsync();
            if (screen != null)
            {
                screen.Set(globalChallengeData.Description, globalChallengeData.LogoUrl, steps);
            }

        }
    }
}
