// Stand-in for Syncfusion's SfPopup and PopupStyle (no registry serves Syncfusion.Maui.Toolkit here),
// written only with the members the app uses: an in-layout panel showing ContentTemplate while IsOpen.
namespace Syncfusion.Maui.Toolkit.Popup;

public class PopupStyle : Element
{
    public static readonly BindableProperty PopupBackgroundProperty = BindableProperty.Create(nameof(PopupBackground), typeof(Color), typeof(PopupStyle), null);

    public Color PopupBackground { get => (Color)GetValue(PopupBackgroundProperty); set => SetValue(PopupBackgroundProperty, value); }
}

public class SfPopup : ContentView
{
    /// <summary>
    /// ShowHeader is only stored and no header is drawn, unlike Syncfusion's SfPopup, which shows a
    /// header by default; this stub also sits in the page layout instead of opening over the page.
    /// </summary>
    public static readonly BindableProperty ShowHeaderProperty = BindableProperty.Create(nameof(ShowHeader), typeof(bool), typeof(SfPopup), true);
    public static readonly BindableProperty StaysOpenProperty = BindableProperty.Create(nameof(StaysOpen), typeof(bool), typeof(SfPopup), false);
    public static readonly BindableProperty PopupStyleProperty = BindableProperty.Create(nameof(PopupStyle), typeof(PopupStyle), typeof(SfPopup), null,
        propertyChanged: (b, o, n) => ((SfPopup)b).OnPopupStyleChanged((PopupStyle)o, (PopupStyle)n));
    public static readonly BindableProperty ContentTemplateProperty = BindableProperty.Create(nameof(ContentTemplate), typeof(DataTemplate), typeof(SfPopup), null,
        propertyChanged: (b, o, n) => ((SfPopup)b).Update());
    public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(SfPopup), false, BindingMode.TwoWay,
        propertyChanged: (b, o, n) => ((SfPopup)b).Update());

    public SfPopup()
    {
        IsVisible = false;
        // With StaysOpen false, a tap on the popup around its content closes it.
        var tap = new TapGestureRecognizer();
        // Syncfusion's SfPopup closes on a tap outside the popup; this stub catches the tap on its
        // own view.
        tap.Tapped += (s, e) => { if (!StaysOpen) IsOpen = false; };
        GestureRecognizers.Add(tap);
    }

    public bool ShowHeader { get => (bool)GetValue(ShowHeaderProperty); set => SetValue(ShowHeaderProperty, value); }
    public bool StaysOpen { get => (bool)GetValue(StaysOpenProperty); set => SetValue(StaysOpenProperty, value); }
    public PopupStyle PopupStyle { get => (PopupStyle)GetValue(PopupStyleProperty); set => SetValue(PopupStyleProperty, value); }
    public DataTemplate ContentTemplate { get => (DataTemplate)GetValue(ContentTemplateProperty); set => SetValue(ContentTemplateProperty, value); }
    public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }

    void Update()
    {
        // The content joins the visual tree as this view's child, so it shares its BindingContext.
        Content = IsOpen ? ContentTemplate?.CreateContent() as View : null;
        IsVisible = IsOpen;
    }

    void OnPopupStyleChanged(PopupStyle oldStyle, PopupStyle newStyle)
    {
        if (oldStyle != null)
            oldStyle.PropertyChanged -= OnStylePropertyChanged;
        if (newStyle != null)
        {
            newStyle.Parent = this;
            newStyle.PropertyChanged += OnStylePropertyChanged;
        }
        BackgroundColor = newStyle?.PopupBackground;
    }

    void OnStylePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == PopupStyle.PopupBackgroundProperty.PropertyName)
            BackgroundColor = PopupStyle.PopupBackground;
    }
}
