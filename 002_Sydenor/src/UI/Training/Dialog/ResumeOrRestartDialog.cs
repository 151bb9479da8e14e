/*
 * Defines a resume-or-restart dialog and a countdown button. In Awake the dialog registers itself
 * with the app-state provider and the event aggregator. Initialize adds a restart button, whose
 * countdown ends in the same restart path as a click, and a resume button. Each of the three
 * outcomes sends an analytics choice, runs the caller's RestartAction or ResumeAction and then
 * hides the dialog, and incoming dialog-action messages reuse the click handlers. OnDestroy undoes
 * the registration. TimeoutButton fills a radial ring, shows the remaining seconds and fires
 * TimedAction when its pausable countdown runs out.
 */
using Sydenor.Backend.Translation;
using System;
using Caliburn.Micro;
using PeldaRia;
using PeldaRia.Analytics;
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;
using UnityEngine;
using UnityEngine.UI;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Sys.RemoteAnalytics;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.Network.SignalR.AppState.Models;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models.IncomingAction;

namespace Sydenor.UI.Training.Dialog
{
    /// <summary>
    /// Dialog showed after leaving just ride session in the middle. Give user a chance to restart from the beginning, or
    /// resume previous session. After 10 seconds, restart the ride automatically.
    /// </summary>
    public class ResumeOrRestartDialog : Design3Dialog, IHandle<CompAppActionMessage<CompAppDialogActionData>>
    {
        /// <summary>
        /// Told the dialog is open in Awake and closed in OnDestroy; both calls are skipped when
        /// IoC returns null.
        /// </summary>
        private ISignalRAppStateProvider appStateProvider;

        private IEventAggregator messenger;

        private IAnalyticEventManager analyticEventManager;

        private IResumeOrRestartAnalyticEvent resumeOrRestartAnalyticEvent;

        /// <summary>
        /// Attached to the restart button in Initialize and null until then, so Paused must not be
        /// used before Initialize.
        /// </summary>
        private SimpleButtonCountDown countdown;

        /// <summary>
        /// Set by the opener; both are invoked with ?., so leaving one null only skips the callback
        /// and the dialog still hides.
        /// </summary>
        public Action RestartAction;
        public Action ResumeAction;
        
        protected override void Awake()
        {
            messenger = IoC.Get<IEventAggregator>();
            // Paired with Unsubscribe in OnDestroy, so a destroyed dialog stops receiving
            // dialog-action messages.
            messenger.SubscribeBeginOnUIThread(this);

            appStateProvider = IoC.Get<ISignalRAppStateProvider>();
            if (appStateProvider != null)
                appStateProvider.SetTrainingSessionDialog(AppTrainingSessionDialogType.ResumeOrRestartJustRide);
            
            analyticEventManager = IoC.Get<IAnalyticEventManager>();
            resumeOrRestartAnalyticEvent = new ResumeOrRestartAnalyticEvent(analyticEventManager);
        }
        
        /// <summary>
        /// Pausing freezes the restart countdown. It reads and writes countdown, which exists only
        /// after Initialize.
        /// </summary>
        public bool Paused
        {
            get => countdown.Paused;
            set => countdown.Paused = value;
        }
        
        protected override void Initialize()
        {
            this.GetAnalytics();
            
            base.Initialize();

            SetTitle(I18n.Training.Get("continueOrRestartDialogTitle"));

            var restartButton = AddButton(
                I18n.Training.Get("continueOrRestartDialogFromTheStart"),
                DialogActionStyle.Cancel,
                RestartButtonClicked);
            countdown = restartButton.CountDown();
            // On expiry the countdown runs RestartButtonTimeouted instead of the click handler, so
            // analytics record Timeout rather than FromStart.
            countdown.CustomAction = RestartButtonTimeouted;
            countdown.SetTimedClick(TimeSpan.FromSeconds(10));

            AddButton(
                I18n.Training.Get("continueOrRestartDialogResume"),
                DialogActionStyle.Default,
                ResumeButtonClicked);
        }

        private void RestartButtonClicked()
        {
            // SendAsync is not awaited, so the callback and hiding go ahead without waiting for
            // the analytics send.
            resumeOrRestartAnalyticEvent
                .WithUserChoice(IResumeOrRestartAnalyticEvent.ResumeOrRestartChoice.FromStart)
                .SendAsync();
            
            // The caller's callback runs before the dialog is hidden.
            RestartAction?.Invoke();
            this.HideDialog();
        }

        /// <summary>
        /// Same steps as RestartButtonClicked, apart from the Timeout analytics choice.
        /// </summary>
        private void RestartButtonTimeouted()
        {
            resumeOrRestartAnalyticEvent
                .WithUserChoice(IResumeOrRestartAnalyticEvent.ResumeOrRestartChoice.Timeout)
                .SendAsync();
            
            RestartAction?.Invoke();
            this.HideDialog();
        }

        private void ResumeButtonClicked()
        {
            resumeOrRestartAnalyticEvent
                .WithUserChoice(IResumeOrRestartAnalyticEvent.ResumeOrRestartChoice.Resume)
                .SendAsync();
            
            ResumeAction?.Invoke();
            this.HideDialog();
        }

        /// <summary>
        /// Lets a DialogAction message press the buttons. It ignores other actions, null data and
        /// other dialog types, then routes Resume and Restart to the click handlers, so analytics
        /// record Resume or FromStart as for a local click. Any other action value does nothing.
        /// </summary>
        void IHandle<CompAppActionMessage<CompAppDialogActionData>>.Handle(
            CompAppActionMessage<CompAppDialogActionData> message)
        {
            if (message.Action != CompAppIncomingActionType.DialogAction || message.Data == null)
                return;
            if (message.Data.Dialog != AppTrainingSessionDialogType.ResumeOrRestartJustRide)
                return;
            if (message.Data.Action == CompAppDialogActionType.Resume)
                ResumeButtonClicked();
            if (message.Data.Action == CompAppDialogActionType.Restart)
                RestartButtonClicked();
        }

        protected override void OnDestroy()
        {
            // Matches the SetTrainingSessionDialog call in Awake, marking this dialog type as
            // closed.
            if (appStateProvider != null)
                appStateProvider.CloseTrainingSessionDialog(AppTrainingSessionDialogType.ResumeOrRestartJustRide);
            
            messenger.Unsubscribe(this);
            
            base.OnDestroy();
        }
    }

    /// <summary>
    /// Button triggering action after timeout with displaying time count.
    /// </summary>
    public class TimeoutButton : UIButton
    {
        private const string CountdownBackground = "Images/Backgrounds/countdown_background_white";

        /// <summary>
        /// Seconds since Start, paused time included.
        /// </summary>
        private double elapsedCountdownTime;
        /// <summary>
        /// Seconds spent paused; the effective elapsed time is elapsedCountdownTime minus this.
        /// </summary>
        private double elapsedPauseTime;
        private TimeSpan lastUpdate;
        private float countdownRatio = 0f;
        private bool paused = false;
        
        private UILabel countdownLabel;
        private UIImage countdownBackground;
        
        public Action TimedAction;
        /// <summary>
        /// Whole seconds to count down. Zero or less makes Update skip the countdown, and it is set
        /// to -1 once TimedAction fires.
        /// </summary>
        public int CountdownDuration { get; set; }
        
        protected override void Initialize()
        {
            base.Initialize();
            
            // Half the height gives fully rounded ends.
            SetCornerRadius(Height / 2);
            
            countdownBackground = UIRect.Create<UIImage>(transform, "countdownBackground");
            countdownBackground.Sprite = Resources.Load<Sprite>(CountdownBackground);
            countdownBackground.Size = countdownBackground.NativeSize / 2f;
            // A radial fill starting at the top and running counterclockwise lets FillAmount draw
            // progress as a ring.
            countdownBackground.ImageType = UnityEngine.UI.Image.Type.Filled;
            countdownBackground.FillMethod = UnityEngine.UI.Image.FillMethod.Radial360;
            countdownBackground.ImageComponent.fillOrigin = (int) UnityEngine.UI.Image.Origin360.Top;
            countdownBackground.ImageComponent.fillClockwise = false;

            countdownLabel = Common.Factories.LabelFactory.Create(countdownBackground.transform, 16,
                Common.Consts.Fonts.DriveMonoExtraBold);
            countdownLabel.Size = new UnityEngine.Vector2(countdownBackground.Width, countdownBackground.Height - 4f);
            countdownLabel.name = "countdownLabel";
            
            SetPreferredWidth();
        }

        public void Pause()
        {
            if (paused)
                return;
            
            paused = true;
        }

        public void Unpause()
        {
            if (!paused)
                return;
            
            paused = false;
        }

        protected override void Start()
        {
            base.Start();
            // Seeds the clock so the first Update measures from Start.
            lastUpdate = global::PeldaRia.Utils.Clocks.Clock.Now;
        }

        protected override void Update()
        {
            base.Update();

            if (CountdownDuration <= 0)
                return;

            double timeDelta = global::PeldaRia.Utils.Clocks.Clock.SecondsSince(lastUpdate);
            lastUpdate = global::PeldaRia.Utils.Clocks.Clock.Now;;

            // While paused, both counters grow by the same delta (pause time stays below total
            // time), so their difference, the ring and the label stay frozen.
            if (paused)
            {
                elapsedCountdownTime += timeDelta;
                if (elapsedPauseTime < elapsedCountdownTime)
                    elapsedPauseTime += timeDelta;
            }
            else
            {
                elapsedCountdownTime += timeDelta;
                // Fires once the effective elapsed time passes the duration. Setting
                // CountdownDuration to -1 makes later Updates return early, so TimedAction runs
                // only once.
                if (elapsedCountdownTime - elapsedPauseTime > CountdownDuration)
                {
                    TimedAction?.Invoke();
                    CountdownDuration = -1;
                }
            }
            
            countdownRatio = (float)(elapsedCountdownTime - elapsedPauseTime) / CountdownDuration;
            countdownBackground.FillAmount = countdownRatio;
            // With a 10 s duration and 2.3 s effective elapsed, ceil(7.7) = 8 is shown and the
            // ring is 23% filled. Min keeps the label from exceeding the duration.
            countdownLabel.Text = Mathf.Min(Mathf.CeilToInt((float) (CountdownDuration - elapsedCountdownTime + elapsedPauseTime)), CountdownDuration).ToString();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            countdownLabel.Top = 4;

            // Centres the ring in the square at the button's left end; the text label ends 24
            // units from the right edge.
            countdownBackground.Center = new Vector2(Height / 2f, Height / 2f);

            Label.Right = Width - 24;
        }
        
        public override void SetPreferredWidth()
        {
            // Ring width plus label width plus 34 units of padding. The layout flag makes
            // LayoutChildren reapply positions.
            Width = countdownBackground.Width + Label.Width + 34;
            NeedsLayoutChildren = true;
        }
    }
}
