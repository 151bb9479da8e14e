/*
 * Styles a search bar for the filter side panel with a secondary border of width 2, a translated
 * placeholder and the side-panel input field style. The border turns informative while the field
 * is selected and returns to secondary when it is deselected. Its filter-section Navigation
 * forwards to the bar's two-argument Navigation and ignores the panel and last-position arguments.
 */
using System;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using static Sydenor.UI.Common.Navigation.Node;
using Sydenor.UI.Common.Search;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Search.FilterPanel
{
    public class SearchFieldPanePartView : SearchBarView, IFilterSection
    {
        protected override void Initialize()
        {
            base.Initialize();
            BorderColor = Colors.Design3.Border.Secondary;
            BorderWidth = 2;
            FieldPlaceholder = I18n.Get("SearchHomeTabCountriesFieldPlaceholder");
        }

        protected override UIInputField CreateInputField()
        {
            var inputField = base.CreateInputField();
            InputFieldFactory.Design3.Style(inputField, InputFieldStyles.SidePanel);
            // Making the input field the first child means Unity draws it before the bar's other
            // children.
            inputField.SetAsFirstSibling();
            
            inputField.OnSelected.AddListener(_ => BorderColor = Colors.Design3.Border.Informative);
            inputField.OnDeselected.AddListener(_ => BorderColor = Colors.Design3.Border.Secondary);
            return inputField;
        }

        public void Navigation(UINavigation navigation, NavBox neighbours, RectTransform panel, bool last)
        {
            Navigation(navigation, neighbours);
        }

        public Action NeedsNavigationUpdate { get; set; }
    }
}
