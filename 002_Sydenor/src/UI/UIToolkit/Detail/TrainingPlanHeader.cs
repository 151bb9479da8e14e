/*
 * Fills the header of a training plan detail page from a TrainingPlanHeaderViewModel: the
 * upper-cased name, the description, status and content tags, the duration, workload and coin
 * attributes, and a row of progress markers. The constructor finds every element under root and
 * registers Set for the header container type. The container constructor chains to it and then
 * calls InitContainer. Set hands each section to its own helper, and each helper clears or hides
 * what it owns before refilling it, so a second load replaces the first.
 */
using TrainingPlanState = Sydenor.Backend.TrainingPlan.Model.TrainingPlanState;
using System;
using System.Linq;
using ArApp.Bff.Model.Content.Response.TrainingPlan;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.TrainingPlan.Model;
using Colors = Sydenor.UI.Common.Consts.Colors.Design3;
using Sydenor.UI.TrainingPlan.Content;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Tiles.Parts;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Detail.Components;
using UnityEngine;
using UnityEngine.UIElements;
using I18n = Sydenor.Backend.Translation.I18n;

namespace Sydenor.UI.UIToolkit.Detail
{
    public class TrainingPlanHeader : DetailContainerScript
    {
        readonly BasicRemoteImage partnerLogo;
        readonly VisualElement tags;
        readonly VisualTreeAsset tagAsset;
        readonly Label title;
        readonly AuthorElement author;
        readonly DetailDescription description;

        readonly Label duration;
        readonly Label workload;
        readonly Label coins;

        readonly VisualElement progress;
        readonly VisualElement progressElements;
        readonly Label progressDone;
        readonly Label progressGoal;

        public TrainingPlanHeader(VisualElement root, DetailPageHeaderContainer<TrainingPlanHeaderViewModel> container)
            : this(root)
        {
            InitContainer(container);
        }

        public TrainingPlanHeader(VisualElement root)
            : base(root)
        {
            RegisterContainerLoaded<DetailPageHeaderContainer<TrainingPlanHeaderViewModel>>(Set);
            
            partnerLogo = root.AssertQ<BasicRemoteImage>("PartnerLogo");
            
            tags = root.AssertQ("Tags");
            // The first child of Tags is used only as the template for every tag built later. It
            // must be captured before Clear removes it, so the layout has to give Tags at least
            // one child.
            tagAsset = tags[0].GetTemplate();
            tags.Clear();
            
            title = root.AssertQ<Label>("Title");
            author = new(root.AssertQ("Author"));
            description = new(root.AssertQ("Description"));

            var attributes = root.AssertQ("Attributes");
            duration = attributes.AssertQ("Duration").AssertQ<Label>();
            workload = attributes.AssertQ("Workload").AssertQ<Label>();
            coins = attributes.AssertQ("Coins").AssertQ<Label>();

            progress = root.AssertQ("Progress");
            progressElements = progress.AssertQ("ProgressElements");
            progressDone = progress.AssertQ<Label>("LabelDone");
            progressGoal = progress.AssertQ<Label>("LabelGoal");
        }

        void Set(DetailPageHeaderContainer<TrainingPlanHeaderViewModel> container)
        {
            var data = container.Data;
            title.text = container.Data.Name.ToUpper();
            description.SetText(data.Description);

            SetPartner();
            SetTags(data);
            author.Set(null);
            
            SetAttributes(data);
            SetProgress(data);
        }

        private void SetPartner()
        {
            // The partner logo is hidden on every load, and nothing here sets its image.
            partnerLogo.SetDisplay(false);
        }
        
        void SetProgress(TrainingPlanHeaderViewModel data)
        {
            // Progress is shown for every state except NotRegistered, and the markers and labels
            // are rebuilt only in that case.
            progress.SetDisplay(data.State != TrainingPlanState.NotRegistered);

            if (data.State != TrainingPlanState.NotRegistered)
            {
                progressElements.Clear();
                int total = data.TrainingUnitsCount;
                int done = data.LastUserSession?.FinishedUnitsCount ?? 0;
            
                // One marker is added per training unit, and the first done markers are switched
                // on. For example, 5 units with 2 finished give five elements, the first two with
                // the on class, and the labels read 2 and 5. A missing LastUserSession counts as 0
                // done.
                for (var i = 0; i < data.TrainingUnitsCount; i++)
                {
                    var element = new VisualElement();
                    element.AddToClassList("progress-element");
                    if (i < done) element.AddToClassList("on");
                    progressElements.Add(element);
                }
            
                progressDone.text = done.ToString();
                progressGoal.text = total.ToString();
            }
        }

        void SetAttributes(TrainingPlanHeaderViewModel data)
        {
            var formatter = new TrainingPlanHeaderFormatter(data);

            duration.text = formatter.Duration.GetFormattedValue();
            workload.text = formatter.Workload.GetFormattedValue();

            // When CoinsForCompletion is zero or negative, the label's parent is hidden, so the
            // surrounding element disappears along with the label.
            if (data.CoinsForCompletion > 0)
            {
                coins.text = formatter.Coins.GetFormattedValue();
                coins.parent.SetDisplay(true);
            }
            else
            {
                coins.parent.SetDisplay(false);
            }
        }

        void SetTags(TrainingPlanHeaderViewModel data)
        {
            tags.Clear();
            
            // At most one status tag comes first: Completed adds a done tag, InProgress adds a
            // joined tag, and other states add none.
            if (data.State == TrainingPlanState.Completed)
            {
                tags.Add(new TileTag(tagAsset.CloneTree(),
                    text: I18n.Get("DoneTag"),
                    SolidBgColor: Colors.NonContextual.JonquilYellow.Default,
                    TextColor: Colors.Text.OnColor,
                    IconPath: "Images/Design3/RouteDetail/icon-yes-bold",
                    IconColor: Colors.Text.OnColor).Root);
            }
            else if (data.State == TrainingPlanState.InProgress)
            {
                tags.Add(new TileTag(tagAsset.CloneTree(),
                    text: I18n.Get("JoinedTag"),
                    SolidBgColor: Colors.NonContextual.Eucalyptus.Default,
                    TextColor: Colors.Text.OnColor,
                    IconPath: "Images/Design3/RouteDetail/icon-yes-bold",
                    IconColor: Colors.Text.OnColor).Root);
            }

            // Content tags follow, skipping null entries and entries with an empty name. Each is
            // cloned from the template and drawn in the tag's own text colour on the canvas
            // background.
            foreach (var tag in data.Tags.Where(x => x != null && !string.IsNullOrEmpty(x.Name)))
            {
                tags.Add(new TileTag(tagAsset.CloneTree(),
                    text: tag.Name,
                    SolidBgColor: Colors.Background.Canvas,
                    TextColor: tag.Color).Root);
            }
        }
    }
}
