/*
 * Profile statistics table with a title, three column headings (7 days, 30 days, lifetime) and one
 * focusable row per statistic. StatisticsViewController is added in Awake, fetches data in Start
 * and hands it to Set. Set formats each value in the user's unit system and builds Row children,
 * tracking the widest text seen in each column. LayoutChildren turns those widths into a shared
 * title-column width and a shared value-column width, then places headings, separator and rows.
 * SetPreferredHeight computes the total height, and DataChanged fires after Set and whenever that
 * height changes, so the owner can lay out again. SetupNavigation and GetBorderNodes link the rows
 * for directional focus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Response.UserStatistics;
using Caliburn.Micro;
using JetBrains.Annotations;
using Sydenor.Backend.Translation;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Statistics;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.Utils;
using PeldaRia.Utils.Units;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Sydenor.UI.UserProfile.Statistics
{
  public class StatisticsView : UIView
  {
    private UILabel titleLabel;
    private UILabel weeklyStatisticColumnTitle;
    private UILabel monthlyStatisticColumnTitle;
    private UILabel allTimeStatisticColumnTitle;

    private UIImage titleSeparator;

    /// <summary>
    /// Widest trimmed text per column across all rows built so far. These values only grow, because
    /// CreateRow keeps the maximum.
    /// </summary>
    private float titleColumnMaxWidth;
    private float weeklyColumnMaxWidth;
    private float monthlyColumnMaxWidth;
    private float allTimeColumnMaxWidth;

    private readonly List<Row> rows = new List<Row>();

    private StatisticsViewController controller;

    /// <summary>
    /// Raised after every Set call, the empty case included, and when SetPreferredHeight changes
    /// Height.
    /// </summary>
    public Action DataChanged;

    protected override void Awake()
    {
      base.Awake();

      // The controller finds this view with GetComponent and supplies the unit system used when
      // formatting values.
      controller = this.AddComponent<StatisticsViewController>();
    }

    protected override void Initialize()
    {
      base.Initialize();

      MaskChildren = true;

      titleLabel = LabelFactory.Design3.Create(transform, "titleLabel", LabelStyles.Uppercase24, Colors.Design3.Text.Default, I18n.Get("UserStatisticsTitle"));

      weeklyStatisticColumnTitle = CreateColumnTitleLabel("weeklyStatisticColumnTitle", I18n.Get("WeeklyStatisticsColumnTitle"));
      monthlyStatisticColumnTitle = CreateColumnTitleLabel("monthlyStatisticColumnTitle", I18n.Get("MonthlyStatisticsColumnTitle"));
      allTimeStatisticColumnTitle = CreateColumnTitleLabel("allTimeStatisticColumnTitle", I18n.Get("AllTimeStatisticsColumnTitle"));

      titleSeparator = Create<UIImage>(transform);
      titleSeparator.name = "titleSeparator";
      titleSeparator.Color = Colors.Design3.Border.Secondary;
      titleSeparator.Height = 2;
    }

    public void Set(UserStatisticsContractData statistics)
    {
      // Null data or an empty 7-day list builds no rows, but listeners still get DataChanged so
      // they can settle the height, which SetPreferredHeight makes 0 without rows.
      if (statistics == null || statistics.Last7Days.IsNullOrEmpty())
        {
        DataChanged?.Invoke();

        return;
      }

      // The row count comes from the 7-day list, and index i is also read from Last30Days and
      // Lifetime. Those lists therefore need at least as many entries, in the same order.
      for (var i = 0; i < statistics.Last7Days.Count; i++)
      {
        var (iconUrl, title, weekly, monthly, allTime) = GetStatisticsRow(statistics, i);

        CreateRow(iconUrl, title, weekly, monthly, allTime, i);
      }

      NeedsLayoutChildren = true;

      DataChanged?.Invoke();
    }

    private UILabel CreateColumnTitleLabel(string name, string text)
    {
      var label = LabelFactory.Design3.Create(transform, name, LabelStyles.Text24Bold, Colors.Design3.Text.Muted, text);
      label.Alignment = TextAnchor.MiddleLeft;
      label.OverflowMode = TextOverflowModes.Truncate;
      return label;
    }

    private void CreateRow(string iconUrl, string title, string weekly, string monthly, string allTime, int i)
    {
      var row = Create<Row>(transform, $"row_{i}");
      // Row.Set trims each label to its text, and the returned widths raise the stored maxima. For
      // example, title widths 120 then 180 leave titleColumnMaxWidth at 180.
      var (titleColumnMaxWidth, weeklyColumnMaxWidth, monthlyColumnMaxWidth, allTimeColumnMaxWidth) = row.Set(iconUrl, title, weekly, monthly, allTime);
      this.titleColumnMaxWidth = Mathf.Max(this.titleColumnMaxWidth, titleColumnMaxWidth);
      this.weeklyColumnMaxWidth = Mathf.Max(this.weeklyColumnMaxWidth, weeklyColumnMaxWidth);
      this.monthlyColumnMaxWidth = Mathf.Max(this.monthlyColumnMaxWidth, monthlyColumnMaxWidth);
      this.allTimeColumnMaxWidth = Mathf.Max(this.allTimeColumnMaxWidth, allTimeColumnMaxWidth);
      rows.Add(row);
    }

    private (string iconUrl, string title, string weekly, string monthly, string allTime) GetStatisticsRow(UserStatisticsContractData statistics, int row)
    {
      var iconUrl = statistics.Last7Days[row].IconUrl;
      var title = statistics.Last7Days[row].Title;
      // Each statistic's Type formats its raw value for the unit system read from the controller.
      var weekly = statistics.Last7Days[row].Type.Format(statistics.Last7Days[row].Value, controller.UnitSystem);
      var monthly = statistics.Last30Days[row].Type.Format(statistics.Last30Days[row].Value, controller.UnitSystem);
      var allTime = statistics.Lifetime[row].Type.Format(statistics.Lifetime[row].Value, controller.UnitSystem);
      return (iconUrl, title, weekly, monthly, allTime);
    }

    protected override void LayoutChildren()
    {
      base.LayoutChildren();

      // With no rows nothing is positioned, and the headings stay where they were.
      if (rows.IsNullOrEmpty()) { return; }

      titleLabel.TrimSize();

      // All three value columns share one width, sized for the widest value in any of them.
      var valueColumnMaxWidth = Mathf.Max(weeklyColumnMaxWidth, monthlyColumnMaxWidth, allTimeColumnMaxWidth);
      var (titleColumnWidth, valueColumnWidth) = GetColumnWidths(titleColumnMaxWidth, valueColumnMaxWidth);

      const float titleToColumnTitlesSpacing = 40f;
      var columnTitlesY = titleLabel.Bottom + titleToColumnTitlesSpacing;

      weeklyStatisticColumnTitle.TrimSize(valueColumnWidth);
      monthlyStatisticColumnTitle.TrimSize(valueColumnWidth);
      allTimeStatisticColumnTitle.TrimSize(valueColumnWidth);

      // This equals each row's weekly label left edge: 24 inset + 32 icon + 12 gap + title column
      // + 24 spacing = title column + 92, so the first heading lines up with the first value
      // column.
      weeklyStatisticColumnTitle.Left = titleColumnWidth + 32 + 12 + 48;
      weeklyStatisticColumnTitle.Top = columnTitlesY;

      monthlyStatisticColumnTitle.Left = weeklyStatisticColumnTitle.Right + 24;
      monthlyStatisticColumnTitle.Top = columnTitlesY;

      allTimeStatisticColumnTitle.Left = monthlyStatisticColumnTitle.Right + 24;
      allTimeStatisticColumnTitle.Top = columnTitlesY;

      // The heading band is at least 48 tall even for short headings, the same floor
      // SetPreferredHeight uses.
      var columnTitlesHeight = Mathf.Max(
        weeklyStatisticColumnTitle.Height,
        monthlyStatisticColumnTitle.Height,
        allTimeStatisticColumnTitle.Height,
        48);

      var y = columnTitlesY + columnTitlesHeight;

      titleSeparator.Top = y;
      titleSeparator.Width = Width;

      y += titleSeparator.Height;

      // Rows stack directly under the separator, each Row.PrefferedHeight (88) tall. The shared
      // column widths are applied before each row's own layout runs.
      foreach (var row in rows)
      {
        row.SetColumnWidths(titleColumnWidth, valueColumnWidth);

        row.Left = 0;
        row.Top = y;
        row.Width = Width;
        row.Height = Row.PrefferedHeight;
        row.NeedsLayoutChildren = true;

        y = row.Bottom;
      }
    }

    /// <summary>
    /// Tries three title-column widths in turn (the widest title itself, then 236, then 156) and
    /// takes the first that leaves each value column wider than the widest value. 156 is used even
    /// if values still do not fit. Example: Width 1000 and title max 300 give (1000-44-300-96)/3 ≈
    /// 186.7; if the widest value is 200, 236 is tried next and gives 208, which is accepted.
    /// </summary>
    private (float TitleColumnWidth, float ValueColumnWidth) GetColumnWidths(float titleColumnMaxWidth, float valueColumnMaxWidth)
    {
      //get scale to fit

      var valueColumnWidth = GetValueColumnWidth(titleColumnMaxWidth);
      if (valueColumnWidth > valueColumnMaxWidth)
      {
        return (titleColumnMaxWidth, valueColumnWidth);
      }

      valueColumnWidth = GetValueColumnWidth(236f);
      if (valueColumnWidth > valueColumnMaxWidth)
      {
        return (236f, valueColumnWidth);
      }

      valueColumnWidth = GetValueColumnWidth(156f);
      return (156f, valueColumnWidth);
    }

    private float GetValueColumnWidth(float titleColumnWidth)
    {
      // The 4 × 24 = 96 covers the 48 title-to-value gap plus the two 24 gaps between value
      // columns.
      const float spacingBetweenColumns = 24f;
      // 32 left margin + 12 icon to title spacing + title + 48 spacing + 3 value columns + 2 spacing between columns
      return (Width - 32 - 12 - titleColumnWidth - 4 * spacingBetweenColumns) / 3;
    }

    /// <summary>
    /// Adds the title height, the fixed 40 gap, the heading band (at least 48), the separator and
    /// 88 per row. For example, title 30, headings 32, separator 2 and three rows give
    /// 30+40+48+2+264 = 384. Without rows the height is 0.
    /// </summary>
    public void SetPreferredHeight()
    {
      var previousHeight = Height;
      const float columnTitlesHeight = 48f;

      var rowsCount = rows.Count;
      Height = rowsCount > 0
        ? titleLabel.Height + 40 + titleSeparator.Height + Mathf.Max(
          weeklyStatisticColumnTitle.Height,
          monthlyStatisticColumnTitle.Height,
          allTimeStatisticColumnTitle.Height,
          columnTitlesHeight) + rowsCount * Row.PrefferedHeight
        : 0;

      if (previousHeight != Height)
      {
        DataChanged?.Invoke();
      }
    }

    /// <summary>
    /// Offers the first row as the top entry point and the last row as the bottom one for
    /// surrounding navigation. Both are null without rows, and the left and right sides are always
    /// null.
    /// </summary>
    public Node.NavBox GetBorderNodes(UINavigation navigation)
    {
      var firstRow = rows.FirstOrDefault();
      var topNode = firstRow == null ? null : navigation.Add(firstRow.SelectableComponent);

      var lastRow = rows.LastOrDefault();
      var bottomNode = lastRow == null ? null : navigation.Add(lastRow.SelectableComponent);

      return new Node.NavBox(topNode, null, bottomNode, null);
    }

    /// <summary>
    /// Links each row to its neighbours. The first row goes up to up, the last row goes down to
    /// down, and every row goes left to left; a single row uses both outside nodes.
    /// </summary>
    public void SetupNavigation(UINavigation navigation, [NotNull] Node up, [NotNull] Node down, [NotNull] Node left)
    {
      for (var i = 0; i < rows.Count; i++)
      {
        var node = navigation.Add(rows[i].SelectableComponent);
        var upNode = i == 0 ? up : navigation.Add(rows[i - 1].SelectableComponent);
        var downNode = i == rows.Count - 1 ? down : navigation.Add(rows[i + 1].SelectableComponent);
        node.Up(upNode).Down(downNode).Left(left);
      }
    }

    /// <summary>
    /// One table line: icon, title and three value labels above a bottom separator, plus a
    /// Selectable so the row can take focus.
    /// </summary>
    private class Row : UIRect
    {
      public const float PrefferedHeight = 88f; // 56 (value column row height) + 24 top spacing + 8 bottom spacing
      /// <summary>
      /// Hides the inherited Spacing with a fixed 24, used for the icon inset and for the gaps
      /// between labels.
      /// </summary>
      public new const float Spacing = 24f;
      public const float IconSize = 32f;

      private UICachedRawImageView icon;
      private UILabel titleLabel;
      private UILabel weeklyLabel;
      private UILabel MonthlyLabel;
      private UILabel allTimeLabel;

      private UIImage separator;

      public Selectable SelectableComponent { get; private set; }

      protected override void Initialize()
      {
        base.Initialize();

        icon = Create<UICachedRawImageView>(transform);
        icon.name = "icon";
        icon.Size = new Vector2(IconSize, IconSize);
        icon.Color = Colors.Design3.Text.Muted;

        titleLabel = LabelFactory.Design3.Create(transform, "titleLabel", LabelStyles.Text24Bold, Colors.Design3.Text.Muted, string.Empty);
        titleLabel.Alignment = TextAnchor.MiddleLeft;

        weeklyLabel = CreateValueLabel("weeklyLabel");
        MonthlyLabel = CreateValueLabel("MonthlyLabel");
        allTimeLabel = CreateValueLabel("allTimeLabel");

        separator = Create<UIImage>(transform);
        separator.name = "separator";
        separator.Color = Colors.Design3.Border.Secondary;
        separator.Height = 2;

        SelectableComponent = this.AddComponent<Selectable>();
      }

      private UILabel CreateValueLabel(string name)
      {
        var label = LabelFactory.Design3.Create(transform, name, LabelStyles.Text24ExtraBold, Colors.Design3.Text.Default, string.Empty);
        label.Alignment = TextAnchor.MiddleLeft;

        return label;
      }

      /// <summary>
      /// Fills the labels and returns their trimmed widths, in title, weekly, monthly, lifetime
      /// order, for the parent's column maxima.
      /// </summary>
      public (float titleColumnMaxWidth, float valueColumnMaxWidth, float monthlyColumnMaxWidth, float allTimeColumnMaxWidth) Set(string iconUrl, string title, string weekly, string monthly, string allTime)
      {
        icon.Url = iconUrl;
        titleLabel.Text = title;
        weeklyLabel.Text = weekly;
        MonthlyLabel.Text = monthly;
        allTimeLabel.Text = allTime;

        titleLabel.TrimSize();
        weeklyLabel.TrimSize();
        MonthlyLabel.TrimSize();
        allTimeLabel.TrimSize();

        return (titleLabel.Width, weeklyLabel.Width, MonthlyLabel.Width, allTimeLabel.Width);
      }

      /// <summary>
      /// Replaces the trimmed widths with the shared widths, so labels start at the same x
      /// positions in every row.
      /// </summary>
      public void SetColumnWidths(float titleColumnWidth, float valueColumnWidth)
      {
        titleLabel.Width = titleColumnWidth;
        weeklyLabel.Width = valueColumnWidth;
        MonthlyLabel.Width = valueColumnWidth;
        allTimeLabel.Width = valueColumnWidth;
      }

      protected override void LayoutChildren()
      {
        base.LayoutChildren();

        icon.Left = Spacing;
        icon.CenterY = Height / 2f;

        titleLabel.Left = icon.Right + 12;
        titleLabel.CenterY = icon.CenterY;

        weeklyLabel.CenterY = icon.CenterY;
        weeklyLabel.Left = titleLabel.Right + Spacing;

        MonthlyLabel.CenterY = icon.CenterY;
        MonthlyLabel.Left = weeklyLabel.Right + Spacing;

        allTimeLabel.CenterY = icon.CenterY;
        allTimeLabel.Left = MonthlyLabel.Right + Spacing;

        // The separator spans the row along its bottom edge.
        separator.Width = Width;
        separator.Bottom = Height;
      }
    }
  }

  /// <summary>
  /// Supplies StatisticsView with data by resolving managers from the IoC container in Awake and
  /// loading statistics once in Start.
  /// </summary>
  public class StatisticsViewController : ViewController
  {
    private IUserProfileManager userProfileManager;
    private UserStatisticsManager manager;
    private StatisticsView view;

    /// <summary>
    /// Read from the current user on each access, so formatting follows the user's unit choice at
    /// the time Set runs.
    /// </summary>
    public UnitSystem UnitSystem => userProfileManager.GetUser().UnitSystem;

    protected override void Awake()
    {
      base.Awake();

      view = GetComponent<StatisticsView>();
      manager = IoC.Get<UserStatisticsManager>();
      userProfileManager = IoC.Get<IUserProfileManager>();
    }

    protected override void Start()
    {
      base.Start();

      LoadData();
    }

    /// <summary>
    /// If the component was destroyed during the await, the result is dropped without touching the
    /// view.
    /// </summary>
    private async void LoadData()
    {
      var stats = await manager.GetUserStatisticsAsync();
      if (IsDestroyed)
      {
        return;
      }

      view.Set(stats);
    }
  }
}
