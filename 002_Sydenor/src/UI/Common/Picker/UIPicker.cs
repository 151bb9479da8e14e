/*
 * Generic dropdown picker: the Item button shows the current value, and clicking it toggles
 * paletteGrid, a grid of UIPickerItem cells. Opening lifts the grid in z. One frame later the grid
 * is relaid and explicit navigation is wired between its cells, with the current value's cell
 * selected. Closing returns selection to Item. Picking a cell closes the grid, shows the value on
 * Item and raises ItemChangedAction, in that order. The grid also closes on a click outside it
 * while enabled and on escape. Subclasses supply Item, SetItem and GetSelectedItemIndex, and fill
 * the grid in Set.
 */
using System;
using System.Collections;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Navigation;
using PeldaRia.UI.Events;

namespace Sydenor.UI.Common.Picker
{
    public abstract class UIPicker<T> : UIView, IEscapeHandler
    {
        /// <summary>
        /// Names share the values 0, 1 and 2, so TopRight, RightBottom, BottomRight and LeftBottom
        /// are the same value. LayoutChildren therefore handles all the names in each value group
        /// identically.
        /// </summary>
        public enum PaletteAlignmentEnum
        {
            TopLeft = 0, TopCenter = 1, TopRight = 2,
            RightTop = 0, RightCenter = 1, RightBottom = 2,
            BottomLeft = 0, BottomCenter = 1, BottomRight = 2,
            LeftTop = 0, LeftCenter = 1, LeftBottom = 2
        }

        /// <summary>
        /// Five columns is the default. Set lowers this when given fewer items.
        /// </summary>
        const int maxColumnCount = 5; //legacy support variable


        protected UIView paletteGrid;
        private GridLayoutGroup paletteLayout;

        public abstract UIPickerItem<T> Item { get; }

        private PaletteAlignmentEnum palleteAlignment = PaletteAlignmentEnum.TopRight;
        public PaletteAlignmentEnum PalleteAlignment
        {
            get => palleteAlignment;
            set
            {
                palleteAlignment = value;
                NeedsLayoutChildren = true;
            }
        }

        /// <summary>
        /// Counts every child of the grid. GetPickerItem expects each of them to carry a
        /// UIPickerItem&lt;T&gt;.
        /// </summary>
        protected int ItemCount => paletteGrid.transform.childCount;
        private int ColumnCount => paletteGrid.GetComponent<GridLayoutGroup>().constraintCount;

        public Action<T> ItemChangedAction { get; set; }

        /// <summary>
        /// True exactly while the palette is shown.
        /// </summary>
        public bool BlockEscape => paletteGrid.Active;

        protected override void Initialize()
        {
            base.Initialize();

            paletteGrid = Create<UIView>(transform);
            paletteGrid.BackgroundColor = Colors.White15;
            paletteGrid.SetCornerRadius(16);
            // The fitter sizes the grid to its preferred size, so it grows with the number of
            // cells and columns.
            ContentSizeFitter sizeFitter = paletteGrid.AddComponent<ContentSizeFitter>();
            sizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            sizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;

            paletteLayout = paletteGrid.AddComponent<GridLayoutGroup>();
            paletteLayout.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            paletteLayout.constraintCount = maxColumnCount;

            paletteLayout.cellSize = new Vector2(50, 50);
            paletteLayout.spacing = new Vector2(10, 10);
            paletteLayout.padding = new RectOffset(10, 10, 10, 10);

            paletteGrid.Active = false;
            // Reading Item here makes subclasses create their item lazily, after paletteGrid
            // exists.
            Item.ButtonComponent.onClick.AddListener(PickerClicked);
            BackgroundColor = Colors.Clear;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Subscribed only while enabled and removed in OnDisable, so a disabled picker gets no
            // click callbacks.
            InputController.Instance.Click += HideOnOutsideClick;
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            InputController.Instance.Click -= HideOnOutsideClick;
        }

        public void PickerClicked()
        {
            paletteGrid.Active = !paletteGrid.Active;
            if (paletteGrid.Active)
            {
                //set palette render to top
                paletteGrid.RectTransform.localPosition = new Vector3(paletteGrid.RectTransform.localPosition.x,
                                                                      paletteGrid.RectTransform.localPosition.y,
                                                                      Parent.localPosition.z - 1000);
            }
            else
            {
                // Returns focus to Item so selection does not stay on a hidden cell.
                EventSystem.current?.SetSelectedGameObject(Item.gameObject);
            }

            // The layout and navigation work runs one frame later. If the grid was closed again
            // meanwhile, navigation setup is skipped.
            StartCoroutine(SetLayoutInCoroutine());
        }

        private IEnumerator SetLayoutInCoroutine()
        {
            yield return null;
            NeedsLayoutChildren = true;
            if (paletteGrid.Active)
                SetupNavigation();
        }

        /// <summary>
        /// Example with 5 columns and 7 cells: index 2 gets left 1, right 3, up none and down 6.
        /// Index 6 gets left 5, right none, up 1 and down itself.
        /// </summary>
        protected virtual void SetupNavigation()
        {
            UnityEngine.UI.Navigation paletteItemNavigation;
            //setup palette navigation
            for (int i = 0; i < paletteGrid.transform.childCount; i++)
            {
                UIPickerItem<T> itemToSetNavOn = GetPickerItem(i);
                UIPickerItem<T> itemLeft = GetPickerItemLeft(i), itemRight = GetPickerItemRight(i);
                UIPickerItem<T> itemAbove = GetPickerItemAbove(i), itemBelow = GetPickerItemBelow(i);
                paletteItemNavigation = itemToSetNavOn.ButtonComponent.navigation;
                paletteItemNavigation.mode = UnityEngine.UI.Navigation.Mode.Explicit;

                paletteItemNavigation.selectOnLeft = itemLeft != null ? itemLeft.ButtonComponent : null;
                paletteItemNavigation.selectOnRight = itemRight != null ? itemRight.ButtonComponent : null;
                paletteItemNavigation.selectOnUp = itemAbove != null ? itemAbove.ButtonComponent : null;
                paletteItemNavigation.selectOnDown = itemBelow != null ? itemBelow.ButtonComponent : null;
                itemToSetNavOn.ButtonComponent.navigation = paletteItemNavigation;
            }

            //set selected item in palette
            EventSystem.current?.SetSelectedGameObject(GetPickerItem(GetSelectedItemIndex()).gameObject);
        }

        /// <summary>
        /// Only index 0 lacks a left neighbour, so moving left from the start of a row goes to the
        /// end of the previous row. With 5 columns, index 5 goes to 4.
        /// </summary>
        UIPickerItem<T> GetPickerItemLeft(int currentItemIndex)
        {
            //left
            if (currentItemIndex == 0)
                return null;

            return GetPickerItem(currentItemIndex - 1);
        }

        /// <summary>
        /// Only the last cell lacks a right neighbour; rows wrap in the same way.
        /// </summary>
        UIPickerItem<T> GetPickerItemRight(int currentItemIndex)
        {
            //right
            if (currentItemIndex >= ItemCount - 1)
                return null;

            return GetPickerItem(currentItemIndex + 1);
        }

        /// <summary>
        /// Cells in the first row have no upward neighbour. With 5 columns, index 6 moves up to 1.
        /// </summary>
        UIPickerItem<T> GetPickerItemAbove(int currentItemIndex)
        {
            //up
            if (currentItemIndex >= ColumnCount)
                return GetPickerItem(Math.Max(currentItemIndex - ColumnCount, 0));

            return null;
        }

        /// <summary>
        /// The target is clamped to the last cell. With 5 columns and 7 cells, index 3 moves down
        /// to 6, and index 6 points to itself.
        /// </summary>
        UIPickerItem<T> GetPickerItemBelow(int currentItemIndex)
        {
            //down
            return GetPickerItem(Math.Min(currentItemIndex + ColumnCount, ItemCount - 1));
        }

        /// <summary>
        /// The index must be below ItemCount.
        /// </summary>
        protected UIPickerItem<T> GetPickerItem(int index)
        {
            return paletteGrid.transform.GetChild(index).GetComponent<UIPickerItem<T>>();
        }

        private void HideOnOutsideClick()
        {
            // Does nothing while the palette is hidden.
            if (!paletteGrid.Active) return;

            // With no current pointer, the point (0, 0) is tested against the grid using
            // Camera.main.
            if (!RectTransformUtility.RectangleContainsScreenPoint(paletteGrid.RectTransform,
                UnityEngine.InputSystem.Pointer.current?.position?.ReadValue() ?? Vector2.zero, Camera.main))
            {
                paletteGrid.Active = false;
            }
        }

        /// <summary>
        /// The base only adjusts the column count. For example, 3 items give 3 columns, while 5 or
        /// more leave the current count unchanged, so this method never raises the count.
        /// </summary>
        public virtual void Set(T currentSelectedItem, params T[] allItems)
        {
            if (allItems.Length < maxColumnCount) //legacy 
                paletteLayout.constraintCount = allItems.Length;
        }

        protected abstract int GetSelectedItemIndex();

        /// <summary>
        /// PickerClicked toggles the palette, so this closes an open palette and refocuses Item
        /// before updating the shown value and notifying listeners.
        /// </summary>
        protected void ItemSelected(T item)
        {
            PickerClicked();
            SetItem(item);
            ItemChangedAction?.Invoke(item);
        }

        public abstract void SetItem(T item);

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The picker takes Item's size, so the palette lies outside the picker's own bounds.
            Size = Item.Size;
            Item.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0f, 0f, 0f, 0f);

            // Value 1 names centre the grid vertically on Item with its Right 10 short of Item's
            // Left. Value 2 names set the grid's Top to Item's Bottom plus 10 and its Left to
            // Item's Left minus 10. Value 0 names throw.
            switch (palleteAlignment)
            {
                case PaletteAlignmentEnum.TopCenter:
                    paletteGrid.CenterY = Item.CenterY;
                    paletteGrid.Right = Item.Left - 10;
                    break;
                case PaletteAlignmentEnum.TopRight:
                    paletteGrid.Top = Item.Bottom + 10;
                    paletteGrid.Left = Item.Left - 10;
                    break;
                default:
                    throw new Exception("not implemented");
            }
        }

        /// <summary>
        /// Has no effect while the palette is hidden.
        /// </summary>
        public void OnEscape()
        {
            if (paletteGrid.Active)
            {
                paletteGrid.Active = false;
                EventSystem.current?.SetSelectedGameObject(Item.gameObject);
            }
        }
    }
}
