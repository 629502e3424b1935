// Stand-in for Syncfusion's SfCircularChart, DoughnutSeries and chart legend (no registry serves
// Syncfusion.Maui.Charts here), written only with the members the app uses: the series data is
// listed as labels (X value and Y value per item) instead of being drawn.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Syncfusion.Maui.Charts;

/// <summary>
/// Turns each DoughnutSeries' items into rows of a colour swatch and an "X: Y" label. A series
/// raises DataChanged when its items source, that collection's contents, its palette or its binding
/// paths change. The chart then rebuilds its whole list, as it also does when series are added or
/// removed or the legend is replaced. Unlike Syncfusion's chart, nothing is drawn, and InnerRadius,
/// ShowDataLabels and IsVisibleOnLegend are stored but never read.
/// </summary>
public class ChartLegendLabelStyle : Element
{
    public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(ChartLegendLabelStyle), null);
    public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(ChartLegendLabelStyle), 12d);

    public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
    public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
}

public class ChartLegend : Element
{
    public static readonly BindableProperty LabelStyleProperty = BindableProperty.Create(nameof(LabelStyle), typeof(ChartLegendLabelStyle), typeof(ChartLegend), null);

    public ChartLegendLabelStyle LabelStyle { get => (ChartLegendLabelStyle)GetValue(LabelStyleProperty); set => SetValue(LabelStyleProperty, value); }
}

public class DoughnutSeries : Element
{
    public static readonly BindableProperty IsVisibleOnLegendProperty = BindableProperty.Create(nameof(IsVisibleOnLegend), typeof(bool), typeof(DoughnutSeries), false);
    public static readonly BindableProperty InnerRadiusProperty = BindableProperty.Create(nameof(InnerRadius), typeof(double), typeof(DoughnutSeries), 0.4);
    public static readonly BindableProperty PaletteBrushesProperty = BindableProperty.Create(nameof(PaletteBrushes), typeof(IList<Brush>), typeof(DoughnutSeries), null,
        propertyChanged: (b, o, n) => ((DoughnutSeries)b).DataChanged?.Invoke(b, EventArgs.Empty));
    public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(object), typeof(DoughnutSeries), null,
        propertyChanged: (b, o, n) => ((DoughnutSeries)b).OnItemsSourceChanged(o, n));
    public static readonly BindableProperty XBindingPathProperty = BindableProperty.Create(nameof(XBindingPath), typeof(string), typeof(DoughnutSeries), null,
        propertyChanged: (b, o, n) => ((DoughnutSeries)b).DataChanged?.Invoke(b, EventArgs.Empty));
    public static readonly BindableProperty YBindingPathProperty = BindableProperty.Create(nameof(YBindingPath), typeof(string), typeof(DoughnutSeries), null,
        propertyChanged: (b, o, n) => ((DoughnutSeries)b).DataChanged?.Invoke(b, EventArgs.Empty));
    public static readonly BindableProperty ShowDataLabelsProperty = BindableProperty.Create(nameof(ShowDataLabels), typeof(bool), typeof(DoughnutSeries), false);

    internal event EventHandler DataChanged;

    public bool IsVisibleOnLegend { get => (bool)GetValue(IsVisibleOnLegendProperty); set => SetValue(IsVisibleOnLegendProperty, value); }
    public double InnerRadius { get => (double)GetValue(InnerRadiusProperty); set => SetValue(InnerRadiusProperty, value); }
    public IList<Brush> PaletteBrushes { get => (IList<Brush>)GetValue(PaletteBrushesProperty); set => SetValue(PaletteBrushesProperty, value); }
    public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
    public string XBindingPath { get => (string)GetValue(XBindingPathProperty); set => SetValue(XBindingPathProperty, value); }
    public string YBindingPath { get => (string)GetValue(YBindingPathProperty); set => SetValue(YBindingPathProperty, value); }
    public bool ShowDataLabels { get => (bool)GetValue(ShowDataLabelsProperty); set => SetValue(ShowDataLabelsProperty, value); }

    void OnItemsSourceChanged(object oldValue, object newValue)
    {
        if (oldValue is INotifyCollectionChanged oldItems)
            oldItems.CollectionChanged -= OnItemsChanged;
        if (newValue is INotifyCollectionChanged newItems)
            newItems.CollectionChanged += OnItemsChanged;
        DataChanged?.Invoke(this, EventArgs.Empty);
    }

    void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => DataChanged?.Invoke(this, EventArgs.Empty);
}

[ContentProperty(nameof(Series))]
public class SfCircularChart : ContentView
{
    public static readonly BindableProperty LegendProperty = BindableProperty.Create(nameof(Legend), typeof(ChartLegend), typeof(SfCircularChart), null,
        propertyChanged: (b, o, n) => ((SfCircularChart)b).Refresh());

    readonly VerticalStackLayout list = new VerticalStackLayout { Spacing = 4, Padding = 10 };

    public SfCircularChart()
    {
        Series.CollectionChanged += OnSeriesChanged;
        Content = list;
    }

    public ObservableCollection<DoughnutSeries> Series { get; } = new ObservableCollection<DoughnutSeries>();
    public ChartLegend Legend { get => (ChartLegend)GetValue(LegendProperty); set => SetValue(LegendProperty, value); }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        foreach (var series in Series)
            SetInheritedBindingContext(series, BindingContext);
    }

    void OnSeriesChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        foreach (DoughnutSeries series in e.OldItems ?? Array.Empty<DoughnutSeries>())
            series.DataChanged -= OnDataChanged;
        foreach (DoughnutSeries series in e.NewItems ?? Array.Empty<DoughnutSeries>())
        {
            series.DataChanged += OnDataChanged;
            SetInheritedBindingContext(series, BindingContext);
        }
        Refresh();
    }

    void OnDataChanged(object sender, EventArgs e) => Refresh();

    // One row per data point: a swatch in the series' palette colour, then "X: Y".
    void Refresh()
    {
        list.Clear();
        foreach (var series in Series)
        {
            int index = 0;
            foreach (var item in series.ItemsSource as IEnumerable ?? Array.Empty<object>())
            {
                var label = new Label { Text = $"{Read(item, series.XBindingPath)}: {Read(item, series.YBindingPath)}", VerticalTextAlignment = TextAlignment.Center };
                // The legend here only restyles these row labels, and no separate legend is shown.
                if (Legend?.LabelStyle is ChartLegendLabelStyle style)
                {
                    label.SetBinding(Label.TextColorProperty, new Binding(nameof(style.TextColor), source: style));
                    label.SetBinding(Label.FontSizeProperty, new Binding(nameof(style.FontSize), source: style));
                }
                var palette = series.PaletteBrushes;
                var swatch = new BoxView { WidthRequest = 14, HeightRequest = 14, Background = palette?.Count > 0 ? palette[index % palette.Count] : null };
                list.Add(new HorizontalStackLayout { Spacing = 8, Children = { swatch, label } });
                index++;
            }
        }
    }

    static object Read(object item, string path) => path == null ? null : item?.GetType().GetProperty(path)?.GetValue(item);
}
