/*
 * Base for detail-page containers that show name/value pairs in a two-column grid. Populate
 * destroys the previous value views. Each AddValue call wraps a formatter's localized text and
 * value view in a ValueNamePairView, 84 high, and appends it. LayoutChildren splits the width into
 * two columns, places the items row by row and sizes the container to fit. For keyboard or pad
 * navigation, GetNodes builds a matrix of rows from the same list, which GetBorderNodes and
 * Navigation use to link neighbours and hand the edges to the surrounding views.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Formatting;
using Sydenor.UI.Common.Formatting.Views;
using Sydenor.UI.Common.Navigation;
using static Sydenor.UI.Common.Navigation.Node;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Content.ContainerViews.DetailPage
{
    public abstract class DetailTableView<TContainer> : SingleDataContainerView<TContainer>
        where TContainer : IDataContentContainer<IContentData>
    {
        /// <summary>
        /// List order is display and navigation order: item i sits in row i / 2, column i % 2.
        /// </summary>
        readonly List<UIRect> values = new();

        /// <summary>
        /// Only top and bottom are read, by LayoutChildren.
        /// </summary>
        readonly Insets margins = new(0, 64, 40, 80);

        protected override void Initialize()
        {
            base.Initialize();
            
            LayoutChildrenMode = LayoutChildrenModeType.Width;
        }
        
        protected override void Populate()
        {
            // Destroying the game objects, not just clearing the list, keeps repopulating from
            // stacking old views.
            values.ForEach(v => Destroy(v.gameObject));
            values.Clear();
        }

        private void AddValue(UIRect view)
        {
            values.Add(view);

            view.Height = 84;
            
            // The count includes the new item, so every item from the third on, which means every
            // row after the first, gets a separator line.
            if (values.Count > 2)
                AddDelimiter(view);

            NeedsLayoutChildren = true;
        }

        private void AddValue(string title, UIRect rect)
        {
            var valueNameView = Create<ValueNamePairView>(transform);
            
            valueNameView.Set(title, rect);
            AddValue(valueNameView);
        }
        
        protected void AddValue(ApiBaseFormatter formatter, bool showIcon = false)
        {
            AddValue(formatter.LocalizedText, formatter.CreateValueView(transform, Sydenor.UI.Common.Styles.LabelStyles.Text24Bold, Colors.Design3.Text.Default, showIcon));
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            var screenWidth = HorizontalSpace;
            // Both columns share the horizontal space less 80. For example, 1000 gives each value
            // a width of 460.
            var valueWidth = (screenWidth - 80) * 0.5f;
            values.ForEach(view => { view.Width = valueWidth; });
            
            var left = LeftMargin;
            global::PeldaRia.UI.GridLayout.LayoutGroup(values, new(left, margins.top), 0, 80, 2);
            // The container's height follows its content: the lowest child's bottom plus the
            // bottom margin.
            Height = GetLowestItemBottom() + margins.bottom;
        }

        static void AddDelimiter(Component view)
        {
            var delimiter = Create<UIView>(view.transform, "delimiter");
            delimiter.Height = 1;
            delimiter.BackgroundColor = Colors.Design3.NonContextual.ElectricIndigo.Default;
            
            // These anchors stretch the one-pixel line across the top edge of the value view.
            delimiter.RectTransform.anchorMin = new(0, 1);
            delimiter.RectTransform.anchorMax = new(1, 1);
            delimiter.Position = Vector2.zero;
        }

        public override bool HasNodes()
        {
            return true;
        }

        List<List<Node>> GetNodes(UINavigation navigation)
        {
            var navMatrix = new List<List<Node>>();

            for (var i = 0; i < values.Count; i++)
            {
                var valueView = values[i];
                var row = Mathf.FloorToInt( i / 2f);
                
                // A Selectable is added when the view has none. Views that navigation.Add rejects
                // are left out of the matrix.
                var node = navigation.Add(valueView.GetComponent<Selectable>() ?? valueView.AddComponent<Selectable>());
                
                if (!node)
                    continue;
                
                if (navMatrix.Count <= row)
                    navMatrix.Add(new List<Node>());

                navMatrix[row].Add(node);
            }

            return Unity.VisualScripting.LinqUtility.NotNull(navMatrix).ToList();
        }

        public override NavBox GetBorderNodes(UINavigation navigation)
        {
            var @default = base.GetBorderNodes(navigation);
            var nodes = GetNodes(navigation);

            // With no navigable values, the base class's border nodes are used.
            if (nodes.Count == 0 || nodes[0].Count == 0)
                return @default;

            var topLeft = nodes[0][0];
            var topRow = nodes[0];
            // With three values, top-left is item 0 and top-right is item 1. Bottom-left and
            // bottom-right are both item 2.
            var topRight = topRow[topRow.Count - 1];
            var bottomLeft = nodes[nodes.Count - 1][0];
            // Bottom-right is the last node of the grid.
            var bottomRight = nodes[nodes.Count - 1][nodes[nodes.Count - 1].Count - 1];

            return new(topLeft, topRight, bottomLeft, bottomRight, null, null, null, null, @default);
        }
        
        public override void Navigation(UINavigation navigation, NavBox surroundings)
        {
            var nodes = GetNodes(navigation);

            if (nodes.Count == 0 || nodes[0].Count == 0)
                return;

            for (var y = 0; y < nodes.Count; y++)
            {
                for (var x = 0; x < nodes[y].Count; x++)
                {
                    // Column 0 leads left into the surrounding view. The last column gets no right
                    // link.
                    if (x > 0)
                        nodes[y][x].Left(nodes[y][x - 1]);
                    else
                        nodes[y][x].Left(surroundings.LeftRect);

                    if (x < nodes[y].Count - 1)
                        nodes[y][x].Right(nodes[y][x + 1]);

                    if (y > 0)
                        nodes[y][x].Up(nodes[y - 1][Mathf.Min(x, nodes[y - 1].Count - 1)]);
                    else
                        nodes[y][x].Up(surroundings.TopRect);

                    // With an odd count the last row has one item. The item above its empty slot,
                    // for example item 1 of 3, goes down into the surrounding view.
                    if (y < nodes.Count - 1 && nodes[y + 1].Count > x)
                        nodes[y][x].Down(nodes[y + 1][x]);
                    else
                        nodes[y][x].Down(surroundings.BottomRect);
                }
            }
        }
    }
}
