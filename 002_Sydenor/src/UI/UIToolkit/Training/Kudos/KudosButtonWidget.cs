/*
 * Shows or hides a kudos button and passes its clicks to whatever callback is assigned to
 * OnClicked. Init stores the kudos manager and the tutorial flag. Init and each local-settings
 * change message then recompute visibility: the button shows in a tutorial, or when the manager
 * reports that kudos are allowed. OpenedState toggles the "opened" style class on the button.
 */
using System;
using Caliburn.Micro;
using JetBrains.Annotations;
using Sydenor.Backend.Kudos;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Customization;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.Kudos
{
    public class KudosButtonWidget : UitkTemplateScript, ITrainingScreenWidget, IHandle<UserSettingsLocalChangedMessage>
    {
        private readonly Button button;

        private KudosManager kudosManager;

        private bool isTutorial;

        [CanBeNull]
        public Action OnClicked { get; set; }

        public bool OpenedState
        {
            get
            {
                return button.ClassListContains("opened");
            }
            set
            {
                button.EnableInClassList("opened", value);
            }
        }

        /// <summary>
        /// Until Init supplies a manager, kudos count as not allowed.
        /// </summary>
        private bool KudosAllowed => kudosManager?.AreKudosAllowed() ?? false;

        public KudosButtonWidget([NotNull] VisualElement root) : base(root)
        {
            button = root.AssertQ<Button>();
            // OnClicked is read at click time, so a callback assigned after construction is still
            // invoked, and with none assigned a click does nothing.
            button.Clicked(() => OnClicked?.Invoke());
        }

        public void Init(KudosManager manager, bool isTutorial)
        {
            kudosManager = manager;
            this.isTutorial = isTutorial;
            SetDisplay(isTutorial || KudosAllowed);
        }

        /// <summary>
        /// A settings change can alter whether kudos are allowed, so visibility is re-evaluated
        /// with the stored tutorial flag.
        /// </summary>
        void IHandle<UserSettingsLocalChangedMessage>.Handle(UserSettingsLocalChangedMessage a)
        {
            SetDisplay(isTutorial || KudosAllowed);
        }
    }
}
