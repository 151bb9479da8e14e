/*
 * Shows a breakdown of time in zones: a title, a primary average, an optional secondary average,
 * and one column per zone whose height is scaled against the zone with the largest percentage. If
 * the model is Invalid, the zones are left out and an empty state is shown instead, with a dash,
 * disabled label styles and, for some attributes, an info box. GetTooltipContent builds the
 * details for one zone from the model of the last Set call, so Set must run first.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Sydenor.Backend;
using Sydenor.Backend.Activity.Summary.Model;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine;
using UnityEngine.UIElements;
using PeldaRia.Utils;
using PeldaRia.Utils.Formatters;

namespace Sydenor.UI.UIToolkit.ActivitySummary
{
    public class ZonesOverview : UitkTemplateScript
    {
        private const string ZoneElementClassName = "zone-element";
        private const string DisabledLabelsClassName = "label-disabled";
        
        private readonly VisualTreeAsset zoneElementTemplate;
        
        private readonly Label titleLabel;
        private readonly (Label Value, Label Unit) primaryValue;
        private readonly VisualElement secondaryValueVE;
        private readonly (Label Value, Label Unit) secondaryValue;
        private readonly VisualElement zoneList;
        
        /// <summary>
        /// Links an attribute to the info box shown when its data is invalid; only HeartRate has an
        /// entry, so other attributes show no box.
        /// </summary>
        private readonly Dictionary<SydenorAttribute , VisualElement> emptyDataInfo;

        private ActivitySummaryZonesViewModel model;
        /// <summary>
        /// A resource path that GetTooltipContent loads as the icon texture.
        /// </summary>
        private string valueIconPath;
        
        public ZonesOverview(VisualElement root, 
            VisualTreeAsset zoneElementTemplate, string valueIconPath) 
            : base(root)
        {
            this.zoneElementTemplate = zoneElementTemplate;
            this.valueIconPath = valueIconPath;
            
            titleLabel = root.AssertQ<Label>("TitleLabel");
            var primaryValueVE = root.AssertQ("PrimaryValue");
            primaryValue = (primaryValueVE.AssertQ<Label>("ValueLabel"), 
                primaryValueVE.AssertQ<Label>("UnitLabel"));

            secondaryValueVE = root.AssertQ("SecondaryValue");
            secondaryValue = (secondaryValueVE.AssertQ<Label>("ValueLabel"), 
                secondaryValueVE.AssertQ<Label>("UnitLabel"));
            
            zoneList = root.AssertQ<VisualElement>("ZoneList");

            emptyDataInfo = new Dictionary<SydenorAttribute, VisualElement>()
            {
                {SydenorAttribute.HeartRate, root.AssertQ("EmptyHeartRateInfoBox")},
            };
        }

        public void Set(ActivitySummaryZonesViewModel viewModel)
        {
            model = viewModel;

            // Resets the empty state left by an earlier call, hiding the info boxes and removing
            // the disabled style, before the new values go in.
            emptyDataInfo.Values.ToList().ForEach(x => x.SetDisplay(false));

            titleLabel.EnableInClassList(DisabledLabelsClassName, false);
            primaryValue.Value.EnableInClassList(DisabledLabelsClassName, false);
            primaryValue.Unit.EnableInClassList(DisabledLabelsClassName, false);

            titleLabel.text = viewModel.Title;

            // The "0" format rounds to a whole number, so 142.6 shows as "143"; the secondary
            // value uses "0.0", so 3.14 shows as "3.1".
            primaryValue.Value.text = $"{viewModel.PrimaryAvgValue:0}";
            primaryValue.Unit.text = viewModel.PrimaryUnit;

            if (!viewModel.HasSecondaryValue)
            {
                secondaryValueVE.SetDisplay(false);
            }
            else
            {
                secondaryValueVE.SetDisplay(true);
                
                secondaryValue.Value.text = $"{viewModel.SecondaryAvgValue:0.0}";
                secondaryValue.Unit.text = viewModel.SecondaryUnit;
            }
            
            // Removes only the zone elements added by earlier calls and leaves the other children
            // of the list in place.
            zoneList.Children().Where(x => x.ClassListContains(ZoneElementClassName))
                .ToList().ForEach(x => x.RemoveFromHierarchy());

            // In the invalid case the zone list stays empty, because the old zones were removed
            // just above.
            if (viewModel.Invalid)
            {
                SetEmptyState(viewModel.AttributeType);
                return;
            }
            
            // Zones must not be empty here, since Max throws on an empty sequence.
            var maxValue = viewModel.Zones.Max(z => z.Percentage);

            foreach (var zone in viewModel.Zones)
            {
                var zoneElement = zoneElementTemplate.CloneTree();
                zoneElement.AddToClassList(ZoneElementClassName);
                zoneElement.tooltip = "zone";
                zoneElement.style.flexGrow = 1;
                zoneElement.focusable = true;
                zoneElement.style.width = new Length(1f / viewModel.Zones.Count, LengthUnit.Percent);

                zoneElement.AssertQ<Label>("ZoneLabel").text = zone.Title;
                zoneElement.AssertQ<Label>("PercentageLabel").text = $"{zone.Percentage:0}%";

                var column = zoneElement.AssertQ("Column");

                float sizeMultiplier = 1f;

                if (maxValue > 0)
                {
                    // The column is pushed down by the share missing from the largest zone: with a
                    // max of 40 and a zone at 10, the multiplier is 0.75, so top is 75% and the
                    // column fills the lower quarter, while the largest zone fills the full
                    // height. When the max is 0 the multiplier stays 1 and every column is pushed
                    // down 100%.
                    sizeMultiplier = 1.0f - (zone.Percentage / (float) maxValue);
                }

                column.style.top = new StyleLength(new Length(sizeMultiplier * 100.0f, LengthUnit.Percent));
                column.style.backgroundColor = zone.Color;
                
                zoneList.Add(zoneElement);
            }
        }
        
        public VisualElement GetTooltipContent(string key, VisualElement target, Func<string, VisualTreeAsset> locateAsset)
        {
            if (!zoneList.Contains(target))
            {
                return null;
            }

            // Counting only zone elements makes the index match model.Zones, because Set adds them
            // in the same order.
            var index = zoneList.Children().Where(x => x.ClassListContains(ZoneElementClassName)).IndexOf(target);

            var viewModel = model.Zones[index];

            var element = locateAsset(key).CloneTree();
            
            element.AssertQ<Label>("ZoneTypeLabel").text = viewModel.Description;
            element.AssertQ<Label>("ZoneRangeLabel").text = viewModel.ZoneRange;
            // The time spent is passed to the formatter in whole seconds as a double.
            element.AssertQ<Label>("TimeLabel").text = TimeFormatter.Format(viewModel.TimeSpent.TotalSeconds);
            element.AssertQ<Label>("PowerLabel").text = viewModel.ValueRange;

            element.AssertQ("Power").AssertQ("Icon").style.backgroundImage =
                Resources.Load<Texture2D>(valueIconPath);

            return element;
        }

        private void SetEmptyState(SydenorAttribute attribute)
        {
            // An attribute with no entry shows no info box, but the other empty-state changes
            // below still apply.
            if (emptyDataInfo.TryGetValue(attribute, out var emptyInfo))
            {
                emptyInfo.SetDisplay(true);
            }
            
            secondaryValueVE.SetDisplay(false);

            // Only the value becomes a dash; the unit keeps the text Set gave it and is greyed out
            // with the disabled class.
            primaryValue.Value.text = "-";
            
            titleLabel.EnableInClassList(DisabledLabelsClassName, true);
            primaryValue.Value.EnableInClassList(DisabledLabelsClassName, true);
            primaryValue.Unit.EnableInClassList(DisabledLabelsClassName, true);
        }
    }
}
