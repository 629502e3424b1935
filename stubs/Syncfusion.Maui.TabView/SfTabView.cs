// Stand-in for Syncfusion's SfTabView and SfTabItem (no registry serves Syncfusion.Maui.TabView here),
// written only with the members the app uses: a row of header buttons over the selected item's content.
using System.Collections.ObjectModel;

namespace Syncfusion.Maui.TabView;

[ContentProperty(nameof(Content))]
public class SfTabItem : Element
{
    public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(string), typeof(SfTabItem), null);
    public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(SfTabItem), null);

    public string Header { get => (string)GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
    public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
}

[ContentProperty(nameof(Items))]
public class SfTabView : ContentView
{
    public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfTabView), 0, BindingMode.TwoWay,
        propertyChanged: (b, o, n) => ((SfTabView)b).ShowSelected());

    readonly HorizontalStackLayout headers = new HorizontalStackLayout { Spacing = 4 };
    readonly Grid body = new Grid();

    public SfTabView()
    {
        Items.CollectionChanged += (s, e) =>
        {
            foreach (SfTabItem item in e.NewItems ?? Array.Empty<SfTabItem>())
                item.PropertyChanged += (sender, args) => { if (args.PropertyName == nameof(SfTabItem.Content)) Rebuild(); };
            Rebuild();
        };
        var layout = new Grid { RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star) } };
        layout.Add(new ScrollView { Orientation = ScrollOrientation.Horizontal, Content = headers }, 0, 0);
        layout.Add(body, 0, 1);
        Content = layout;
    }

    public ObservableCollection<SfTabItem> Items { get; } = new ObservableCollection<SfTabItem>();
    public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        foreach (var item in Items)
            SetInheritedBindingContext(item, BindingContext);
    }

    // Every item's content stays in the visual tree (so its bindings and names work while hidden);
    // each sits in its own host, and only the selected host is visible.
    void Rebuild()
    {
        headers.Clear();
        body.Clear();
        for (int i = 0; i < Items.Count; i++)
        {
            int index = i;
            SetInheritedBindingContext(Items[i], BindingContext);
            // Each header in this stub is a plain Button, bold when selected, unlike Syncfusion's
            // SfTabView, whose tab bar marks the selected tab with an indicator.
            var button = new Button();
            button.SetBinding(Button.TextProperty, new Binding(nameof(SfTabItem.Header), source: Items[i]));
            button.Clicked += (s, e) => SelectedIndex = index;
            headers.Add(button);
            var content = Items[i].Content;
            (content?.Parent as ContentView)?.Content = null;
            body.Add(new ContentView { Content = content });
        }
        ShowSelected();
    }

    void ShowSelected()
    {
        for (int i = 0; i < headers.Count; i++)
        {
            ((Button)headers[i]).FontAttributes = i == SelectedIndex ? FontAttributes.Bold : FontAttributes.None;
            ((View)body[i]).IsVisible = i == SelectedIndex;
        }
    }
}
