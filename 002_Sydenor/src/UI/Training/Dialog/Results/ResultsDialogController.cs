/*
 * Bridges the results dialog and the user profile. Awake finds the ResultsDialog on the same
 * object and resolves IUserProfileManager through IoC. SetResults converts the current user's hex
 * color and hands it to the dialog with the results.
 */
using Sydenor.Backend.Utils;
using System.Collections.Generic;
using Caliburn.Micro;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.User;
using Sydenor.UI.Common.Consts;
using Sydenor.Utils;
using PeldaRia.UI.Controller;
using UnityEngine;

namespace Sydenor.UI.Training.Dialog.Results
{
    public class ResultsDialogController : ViewController
    {
        private ResultsDialog view;
        private IUserProfileManager userProfileManager;
        
        protected override void Awake()
        {
            base.Awake();

            view = GetComponent<ResultsDialog>();
            userProfileManager = IoC.Get<IUserProfileManager>();
        }

        public void SetResults(
            List<UserSplitResultData> topResults,
            UserSplitResultData userResult
        )
        {
            // Needs Awake to have run first, since both view and userProfileManager are set there.
            Color userColor = ColorUtils.FromHex(userProfileManager.GetUser().UserColor);
            view.SetResults(topResults, userResult, userColor);
        }
    }
}
