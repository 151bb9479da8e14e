/*
 * Wraps a Unity Button so a click runs the synchronous Action and then, if set, an AsyncAction
 * whose Task a coroutine waits on. While that task runs, the button is non-interactable and
 * OnAsyncTaskStart fires. When the task ends, whether successful, canceled or faulted,
 * interactability returns and OnAsyncTaskFinish fires. The pending task and its coroutine live in
 * two fields shared by Clicked, WaitForAsyncTask and AbortAsyncAction, so a new click, disabling
 * or destroying drops the previous wait first. Layout runs the base layout, then the optional
 * ButtonLayout, then OnLayout, which extension components subscribe to.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Threading;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Buttons
{
    public class SimpleButton : UIButton
    {
        /// <summary>
        /// Both accessors throw, so any use fails at run time as well as drawing the compile-time
        /// warning.
        /// </summary>
        [Obsolete("Please use SimpleButton.Action (or AsyncAction) instead of OnClick")]
        public Button.ButtonClickedEvent OnClick
        {
            get => throw new NotImplementedException("Please use SimpleButton.Action (or AsyncAction) instead of OnClick");
            set => throw new NotImplementedException("Please use SimpleButton.Action (or AsyncAction) instead of OnClick");
        }

        public Action Action { get; set; }
        public Func<Task> AsyncAction { get; set; }
        public SimpleButtonLayout ButtonLayout { get; set; }
        public Action OnAsyncTaskStart { get; set; }
        public Action OnAsyncTaskFinish { get; set; }
        public Action OnLayout { get; set; }

        /// <summary>
        /// A MaxWidth of zero or less means no limit; e.g. MaxWidth 0 gives float.MaxValue, while
        /// MaxWidth 300 gives 300.
        /// </summary>
        public float CorrectMaxWidth => MaxWidth > 0 ? MaxWidth : float.MaxValue;
        public new bool HasImage => base.HasImage;
        public new bool HasLabel => base.HasLabel;

        /// <summary>
        /// Task started by the latest click and the coroutine waiting on it; both are null when
        /// nothing is pending.
        /// </summary>
        private Task runningAsyncTask;
        private Coroutine taskHandler;

        protected override void Initialize()
        {
            base.Initialize();
            // Registered once at initialization, so every Button click goes through Action and
            // AsyncAction.
            ButtonComponent.onClick.AddListener(this.Clicked);
        }

        public void DisableNavigation()
        {
            var nav = this.ButtonComponent.navigation;
            nav.mode = UnityEngine.UI.Navigation.Mode.None;
            this.ButtonComponent.navigation = nav;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // OnLayout runs last, so extensions place their children against the final button size
            // and icon position.
            this.ButtonLayout?.Layout(this);
            this.OnLayout?.Invoke();
        }

        public virtual void SetPreferredSize()
        {
            // With a ButtonLayout, its PreferredSize sets the whole Size and the base width sizing
            // is skipped.
            if (this.ButtonLayout != null)
            {
                this.Size = this.ButtonLayout.PreferredSize(this);
                return;
            }

            base.SetPreferredWidth();
        }

        [Obsolete("You should call SimpleButton.SetPreferredSize instead of SetPreferredWidth")]
        public override void SetPreferredWidth()
        {
            // SetPreferredSize calls base.SetPreferredWidth rather than this override, so there is
            // no recursion.
            this.SetPreferredSize();
        }

        protected void Clicked()
        {
            // The synchronous Action runs before any async work, and both run when both are set.
            this.Action?.Invoke();

            if (this.AsyncAction != null)
            {
                // Dropping any earlier wait first means a repeated click never leaves two
                // coroutines writing the same fields.
                this.AbortAsyncAction();
                this.AsyncTaskStart();

                this.runningAsyncTask = this.AsyncAction.Invoke();
                // StartCoroutine needs an active object; when inactive, the task still runs but no
                // finish callback is scheduled for it.
                if (this.gameObject != null && this.gameObject.activeInHierarchy)
                {
                    this.taskHandler = this.StartCoroutine(this.WaitForAsyncTask(this.runningAsyncTask));
                }
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Disabling stops the wait and restores interactability, so no finish callback runs
            // while the button is hidden.
            this.AbortAsyncAction();
        }

        protected override void OnDestroy()
        {
            this.AbortAsyncAction();
            base.OnDestroy();
        }

        private void AbortAsyncAction()
        {
            if (this.taskHandler != null)
            {
                this.StopCoroutine(this.taskHandler);
            }

            // Only the wait coroutine is stopped; the abandoned task is handed to AsyncCall, and
            // this method does not cancel it.
            this.runningAsyncTask?.AsyncCall(nameof(this.AbortAsyncAction));

            this.taskHandler = null;
            this.runningAsyncTask = null;

            if (this.ButtonComponent != null)
            {
                this.ButtonComponent.interactable = true;
            }
        }

        private IEnumerator WaitForAsyncTask(Task task)
        {
            // Polls IsCompleted once per frame; the rest of the coroutine runs on Unity's main
            // thread, so the callbacks can touch UI.
            yield return new WaitUntil(() => task.IsCompleted);
            // Cancellation counts as a normal finish; only a faulted task goes to AsyncTaskFailed,
            // with its AggregateException.
            if (task.IsCompletedSuccessfully || task.IsCanceled)
            {
                this.AsyncTaskFinish();
            }
            else
            {
                this.AsyncTaskFailed(task.Exception);
            }

            this.taskHandler = null;
            this.runningAsyncTask = null;
        }

        protected virtual void AsyncTaskStart()
        {
            this.ButtonComponent.interactable = false;
            this.OnAsyncTaskStart?.Invoke();
        }

        protected virtual void AsyncTaskFinish()
        {
            this.ButtonComponent.interactable = true;
            this.OnAsyncTaskFinish?.Invoke();
        }

        protected virtual void AsyncTaskFailed(Exception e)
        {
            // By default a failure is handled like a finish and re-enables the button; subclasses
            // can override this to report the exception.
            this.AsyncTaskFinish();
        }
    }
}
