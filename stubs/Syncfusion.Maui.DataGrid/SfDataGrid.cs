// Stand-in for Syncfusion's SfDataGrid and its columns/style (no registry serves Syncfusion.Maui.DataGrid here),
// written only with the members the app uses: a header row over a CollectionView of rows.
using System.Collections;
using System.Collections.ObjectModel;
using MauiSelectionMode = Microsoft.Maui.Controls.SelectionMode;

namespace Syncfusion.Maui.DataGrid;

/// <summary>
/// Shows a bold header row above a CollectionView whose item template fills one fixed-width label
/// per visible column, read by reflection from the row object's property named by MappingName.
/// Changing the columns or DefaultStyle rebuilds the header and the template, and selection is
/// passed on only when SelectionMode is Single. Unlike Syncfusion's grid, columns are never
/// generated from the items, so AutoGenerateColumnsMode has no effect, and SelectionUnit,
/// AllowDiagonalScrolling and AllowPullToRefresh are stored but never read.
/// </summary>
public enum AutoGenerateColumnsMode { None, RetainOld }
public enum DataGridSelectionUnit { Row }
public enum DataGridSelectionMode { None, Single }

public class DataGridSelectionChangedEventArgs : EventArgs
{
    public DataGridSelectionChangedEventArgs(IList<object> addedRows, IList<object> removedRows) { AddedRows = addedRows; RemovedRows = removedRows; }
    public IList<object> AddedRows { get; }
    public IList<object> RemovedRows { get; }
}

public class DataGridStyle : Element
{
    public static readonly BindableProperty HeaderRowTextColorProperty = BindableProperty.Create(nameof(HeaderRowTextColor), typeof(Color), typeof(DataGridStyle), null);
    public static readonly BindableProperty RowTextColorProperty = BindableProperty.Create(nameof(RowTextColor), typeof(Color), typeof(DataGridStyle), null);

    public Color HeaderRowTextColor { get => (Color)GetValue(HeaderRowTextColorProperty); set => SetValue(HeaderRowTextColorProperty, value); }
    public Color RowTextColor { get => (Color)GetValue(RowTextColorProperty); set => SetValue(RowTextColorProperty, value); }
}

public class DataGridColumn : BindableObject
{
    public static readonly BindableProperty HeaderTextProperty = BindableProperty.Create(nameof(HeaderText), typeof(string), typeof(DataGridColumn), null);
    public static readonly BindableProperty MappingNameProperty = BindableProperty.Create(nameof(MappingName), typeof(string), typeof(DataGridColumn), null);
    public static readonly BindableProperty VisibleProperty = BindableProperty.Create(nameof(Visible), typeof(bool), typeof(DataGridColumn), true);
    public static readonly BindableProperty CellTextAlignmentProperty = BindableProperty.Create(nameof(CellTextAlignment), typeof(TextAlignment), typeof(DataGridColumn), TextAlignment.Center);

    public string HeaderText { get => (string)GetValue(HeaderTextProperty); set => SetValue(HeaderTextProperty, value); }
    public string MappingName { get => (string)GetValue(MappingNameProperty); set => SetValue(MappingNameProperty, value); }
    public bool Visible { get => (bool)GetValue(VisibleProperty); set => SetValue(VisibleProperty, value); }
    public TextAlignment CellTextAlignment { get => (TextAlignment)GetValue(CellTextAlignmentProperty); set => SetValue(CellTextAlignmentProperty, value); }
}

public class DataGridTextColumn : DataGridColumn
{
}

public class SfDataGrid : ContentView
{
    const double ColumnWidth = 100;

    public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfDataGrid), null);
    public static readonly BindableProperty AutoGenerateColumnsModeProperty = BindableProperty.Create(nameof(AutoGenerateColumnsMode), typeof(AutoGenerateColumnsMode), typeof(SfDataGrid), AutoGenerateColumnsMode.RetainOld);
    public static readonly BindableProperty SelectionUnitProperty = BindableProperty.Create(nameof(SelectionUnit), typeof(DataGridSelectionUnit), typeof(SfDataGrid), DataGridSelectionUnit.Row);
    public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(DataGridSelectionMode), typeof(SfDataGrid), DataGridSelectionMode.None,
        propertyChanged: (b, o, n) => ((SfDataGrid)b).rows.SelectionMode = (DataGridSelectionMode)n == DataGridSelectionMode.None ? MauiSelectionMode.None : MauiSelectionMode.Single);
    public static readonly BindableProperty AllowDiagonalScrollingProperty = BindableProperty.Create(nameof(AllowDiagonalScrolling), typeof(bool), typeof(SfDataGrid), true);
    public static readonly BindableProperty AllowPullToRefreshProperty = BindableProperty.Create(nameof(AllowPullToRefresh), typeof(bool), typeof(SfDataGrid), false);
    public static readonly BindableProperty DefaultStyleProperty = BindableProperty.Create(nameof(DefaultStyle), typeof(DataGridStyle), typeof(SfDataGrid), null,
        defaultValueCreator: b => new DataGridStyle(), propertyChanged: (b, o, n) => ((SfDataGrid)b).Refresh());

    readonly Grid header = new Grid();
    readonly CollectionView rows = new CollectionView { SelectionMode = MauiSelectionMode.None };

    public SfDataGrid()
    {
        rows.SetBinding(ItemsView.ItemsSourceProperty, new Binding(nameof(ItemsSource), source: this));
        rows.SelectionChanged += OnRowsSelectionChanged;
        Columns.CollectionChanged += (s, e) => Refresh();
        var body = new Grid { RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star) } };
        body.Add(header, 0, 0);
        body.Add(rows, 0, 1);
        Content = new ScrollView { Orientation = ScrollOrientation.Horizontal, Content = body };
        Refresh();
    }

    public event EventHandler<DataGridSelectionChangedEventArgs> SelectionChanged;

    public ObservableCollection<DataGridColumn> Columns { get; } = new ObservableCollection<DataGridColumn>();
    public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
    public AutoGenerateColumnsMode AutoGenerateColumnsMode { get => (AutoGenerateColumnsMode)GetValue(AutoGenerateColumnsModeProperty); set => SetValue(AutoGenerateColumnsModeProperty, value); }
    public DataGridSelectionUnit SelectionUnit { get => (DataGridSelectionUnit)GetValue(SelectionUnitProperty); set => SetValue(SelectionUnitProperty, value); }
    public DataGridSelectionMode SelectionMode { get => (DataGridSelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
    public bool AllowDiagonalScrolling { get => (bool)GetValue(AllowDiagonalScrollingProperty); set => SetValue(AllowDiagonalScrollingProperty, value); }
    public bool AllowPullToRefresh { get => (bool)GetValue(AllowPullToRefreshProperty); set => SetValue(AllowPullToRefreshProperty, value); }
    public DataGridStyle DefaultStyle { get => (DataGridStyle)GetValue(DefaultStyleProperty); set => SetValue(DefaultStyleProperty, value); }

    // Rebuilds the header and makes the rows rebuild with the current columns and style.
    void Refresh()
    {
        Fill(header, null, true);
        rows.ItemTemplate = new DataTemplate(() =>
        {
            var row = new Grid();
            row.BindingContextChanged += (s, e) => Fill(row, row.BindingContext, false);
            return row;
        });
    }

    void Fill(Grid grid, object item, bool isHeader)
    {
        grid.Clear();
        grid.ColumnDefinitions.Clear();
        foreach (var column in Columns.Where(c => c.Visible))
        {
            var label = new Label
            {
                Padding = 4,
                Text = isHeader ? column.HeaderText : item?.GetType().GetProperty(column.MappingName ?? string.Empty)?.GetValue(item)?.ToString(),
                HorizontalTextAlignment = isHeader ? TextAlignment.Center : column.CellTextAlignment,
                FontAttributes = isHeader ? FontAttributes.Bold : FontAttributes.None,
            };
            label.SetBinding(Label.TextColorProperty, new Binding(isHeader ? nameof(DataGridStyle.HeaderRowTextColor) : nameof(DataGridStyle.RowTextColor), source: DefaultStyle));
            grid.ColumnDefinitions.Add(new ColumnDefinition(ColumnWidth));
            grid.Add(label, grid.ColumnDefinitions.Count - 1, 0);
        }
    }

    void OnRowsSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (SelectionMode == DataGridSelectionMode.None)
            return;
        var added = e.CurrentSelection.Except(e.PreviousSelection).ToList();
        var removed = e.PreviousSelection.Except(e.CurrentSelection).ToList();
        if (added.Count > 0 || removed.Count > 0)
            SelectionChanged?.Invoke(this, new DataGridSelectionChangedEventArgs(added, removed));
    }
}
