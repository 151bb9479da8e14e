/*
 * Coordinates the four live segment panels under one root so that at most one is visible at a
 * time. Controller events switch panels: approaching shows the info panel, segment start shows
 * progress, and finish shows the overcome and/or result panels. `Update` hides everything when
 * live segments are off and otherwise refreshes the first active segment's progress. Finishing
 * runs on timers: premium riders who beat a record see the overcome panel for 5 s, then the result
 * for 10 s. Everyone else sees the result for 10 s. The root is then hidden unless a new segment's
 * progress panel took over.
 */
using Sydenor.Backend.LiveSegment.Model;
using Sydenor.Backend.Training.LiveSegment;
using Sydenor.UI.Training.LiveSegment;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Customization;
using Sydenor.Utils;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.LiveSegment
{
    public class LiveSegmentWidget : UitkTemplateScript, ITrainingScreenWidget
    {
        private readonly LiveSegmentInfoView infoWidget;
        private readonly LiveSegmentProgressView progressWidget;
        private readonly LiveSegmentOvercomeView overcomeWidget;
        private readonly LiveSegmentResultView resultWidget;

        /// <summary>
        /// Set by `Init`. While it is null, `Update` hides the widget every frame.
        /// </summary>
        private LiveSegmentsController liveSegmentsController;
        
        public LiveSegmentWidget(VisualElement root) : base(root)
        {
            infoWidget = new LiveSegmentInfoView(root.AssertQ("LiveSegmentInfo"));
            progressWidget = new LiveSegmentProgressView(root.AssertQ("LiveSegmentProgress"));
            overcomeWidget = new LiveSegmentOvercomeView(root.AssertQ("LiveSegmentOvercome"));
            resultWidget = new LiveSegmentResultView(root.AssertQ("LiveSegmentResult"));
                       
            Root.SetDisplay(false);
        }
        
        public void Init(LiveSegmentsController controller)
        {
            liveSegmentsController = controller;
            if(liveSegmentsController == null)
                return;
            
            liveSegmentsController.OnApproachingSegment += ShowApproachingView;
            liveSegmentsController.OnSegmentStarted += ShowProgressView;
            // The event's first argument is discarded; only the result is used.
            liveSegmentsController.SegmentFinished += (_, result) => OnSegmentFinished(result);
        }

        protected override void Update()
        {
            base.Update();
            // Comparing with `!= true` covers both a missing controller and disabled live
            // segments.
            if (liveSegmentsController?.LiveSegmentsEnabled != true)
            {
                Root.SetDisplay(false);
                return;
            }
            
            var firstActive = liveSegmentsController?.FirstActiveSegment;
            // The active segment ended while its progress panel was still shown, so the null call
            // hides the root.
            if (firstActive == null && progressWidget.GetDisplay())
            {
                ShowProgressView(null);   
            }
            
            // Progress values are refreshed every frame without changing which panel is shown.
            if (firstActive != null && liveSegmentsController.LiveSegmentsEnabled)
            {
                progressWidget.Set(firstActive);
            }
        }

        private void ShowProgressView(ActiveLiveSegment segment)
        {
            if (segment == null)
            {
                Root.SetDisplay(false);
                return;
            }
            
            progressWidget.Set(segment);
            
            infoWidget.SetDisplay(false);
            overcomeWidget.SetDisplay(false);
            resultWidget.SetDisplay(false);
            progressWidget.SetDisplay();
            Root.SetDisplay();
        }

        private void ShowApproachingView(TrainingLiveSegment segment)
        {
            // An approach notice is ignored while the root is visible, so it never replaces a
            // progress, overcome or result panel on screen.
            if (Root.GetDisplay())
            {
                return;
            }
            
            if (segment == null)
            {
                Root.SetDisplay(false);
                return;
            }
            
            infoWidget.Set(segment);
            
            progressWidget.SetDisplay(false);
            overcomeWidget.SetDisplay(false);
            resultWidget.SetDisplay(false);
            infoWidget.SetDisplay();
            Root.SetDisplay();
        }

        private void OnSegmentFinished(LiveSegmentResult result)
        {
            // Progress must be hidden first, because `ShowOvercomeView` and `ShowResultView` both
            // return early while it is displayed.
            progressWidget.SetDisplay(false);
            
            // Timeline here: overcome panel at 0 s, result panel at 5 s, hide at 15 s.
            if (liveSegmentsController.ConnectionType == LiveSegmentConnectionType.Premium &&
                (result.OvercomeBest || result.OvercomePr))
            {
                ShowOvercomeView(result);

                Root.schedule.Execute(() =>
                    {
                        ShowResultView(result);
                        
                        Root.schedule.Execute(() =>
                            {
                                // If a new segment started in the meantime, its progress panel is
                                // showing and the root must stay visible.
                                if (progressWidget.GetDisplay())
                                {
                                    return;
                                }
                                Root.SetDisplay(false);
                            })
                            .StartingIn(10000);
                    })
                    .StartingIn(5000);
            }
            else
            {
                ShowResultView(result);
                Root.schedule.Execute(() =>
                    {
                        if (progressWidget.GetDisplay())
                        {
                            return;
                        }
                        Root.SetDisplay(false);
                    })
                    .StartingIn(10000);
            }
        }

        private void ShowResultView(LiveSegmentResult result)
        {
            // A segment in progress takes priority, so a result shown from a delayed timer never
            // covers it.
            if (progressWidget.GetDisplay())
            {
                return;
            }
            
            if (result == null)
            {
                Root.SetDisplay(false);
                return;
            }
            
            resultWidget.Set(result, liveSegmentsController.ConnectionType);
            
            infoWidget.SetDisplay(false);
            overcomeWidget.SetDisplay(false);
            progressWidget.SetDisplay(false);
            resultWidget.SetDisplay();
            Root.SetDisplay();
        }
        
        private void ShowOvercomeView(LiveSegmentResult result)
        {
            if (progressWidget.GetDisplay())
            {
                return;
            }
            
            // A null result, or one with no record beaten, falls through to the result view; that
            // view hides the root when the result is null.
            if (result == null || result.OvercomeBest == false && result.OvercomePr == false)
            {
                ShowResultView(result);
                return;
            }
            
            overcomeWidget.Set(result);
            
            infoWidget.SetDisplay(false);
            progressWidget.SetDisplay(false);
            resultWidget.SetDisplay(false);
            overcomeWidget.SetDisplay();
            Root.SetDisplay();
        }
    }
}
