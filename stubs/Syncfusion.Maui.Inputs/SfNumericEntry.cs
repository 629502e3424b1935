// Stand-in for Syncfusion's SfNumericEntry (no registry serves Syncfusion.Maui.Inputs here),
// written only with the members the app uses: an Entry whose text follows Value.
using System.Globalization;

namespace Syncfusion.Maui.Inputs;

public enum NumericEntryUpDownPlacementMode { Inline, InlineVertical }

public class NumericEntryValueChangedEventArgs : EventArgs
{
    public NumericEntryValueChangedEventArgs(double? oldValue, double? newValue) { OldValue = oldValue; NewValue = newValue; }
    public double? OldValue { get; }
    public double? NewValue { get; }
}

public class SfNumericEntry : ContentView
{
    public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(double?), typeof(SfNumericEntry), null, BindingMode.TwoWay,
        coerceValue: (b, v) => ((SfNumericEntry)b).Clamp((double?)v),
        propertyChanged: (b, o, n) => ((SfNumericEntry)b).OnValueChanged((double?)o, (double?)n));
    public static readonly BindableProperty MinimumProperty = BindableProperty.Create(nameof(Minimum), typeof(double), typeof(SfNumericEntry), double.MinValue,
        propertyChanged: (b, o, n) => b.CoerceValue(ValueProperty));
    public static readonly BindableProperty MaximumProperty = BindableProperty.Create(nameof(Maximum), typeof(double), typeof(SfNumericEntry), double.MaxValue,
        propertyChanged: (b, o, n) => b.CoerceValue(ValueProperty));
    public static readonly BindableProperty CustomFormatProperty = BindableProperty.Create(nameof(CustomFormat), typeof(string), typeof(SfNumericEntry), null,
        propertyChanged: (b, o, n) => ((SfNumericEntry)b).ShowValue());
    /// <summary>
    /// ShowBorder, UpDownPlacementMode, UpDownButtonColor and ClearButtonColor are only stored in
    /// this stub, which shows a bare Entry with no border, up-down buttons or clear button, unlike
    /// Syncfusion's SfNumericEntry, which draws a border while ShowBorder is true and draws its
    /// buttons in these colours.
    /// </summary>
    public static readonly BindableProperty ShowBorderProperty = BindableProperty.Create(nameof(ShowBorder), typeof(bool), typeof(SfNumericEntry), true);
    public static readonly BindableProperty UpDownPlacementModeProperty = BindableProperty.Create(nameof(UpDownPlacementMode), typeof(NumericEntryUpDownPlacementMode), typeof(SfNumericEntry), NumericEntryUpDownPlacementMode.Inline);
    public static readonly BindableProperty UpDownButtonColorProperty = BindableProperty.Create(nameof(UpDownButtonColor), typeof(Color), typeof(SfNumericEntry), null);
    public static readonly BindableProperty ClearButtonColorProperty = BindableProperty.Create(nameof(ClearButtonColor), typeof(Color), typeof(SfNumericEntry), null);
    public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SfNumericEntry), null);
    public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create(nameof(HorizontalTextAlignment), typeof(TextAlignment), typeof(SfNumericEntry), TextAlignment.Start);
    public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(SfNumericEntry), 14d);

    readonly Entry entry = new Entry { Keyboard = Keyboard.Numeric, BackgroundColor = Colors.Transparent };
    bool showing;

    public SfNumericEntry()
    {
        entry.SetBinding(Entry.TextColorProperty, new Binding(nameof(TextColor), source: this));
        entry.SetBinding(Entry.HorizontalTextAlignmentProperty, new Binding(nameof(HorizontalTextAlignment), source: this));
        entry.SetBinding(Entry.FontSizeProperty, new Binding(nameof(FontSize), source: this));
        entry.TextChanged += (s, e) => ReadText();
        entry.Unfocused += (s, e) => ShowValue();
        entry.Completed += (s, e) => ShowValue();
        Content = entry;
    }

    public event EventHandler<NumericEntryValueChangedEventArgs> ValueChanged;

    public double? Value { get => (double?)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
    public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
    public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
    public string CustomFormat { get => (string)GetValue(CustomFormatProperty); set => SetValue(CustomFormatProperty, value); }
    public bool ShowBorder { get => (bool)GetValue(ShowBorderProperty); set => SetValue(ShowBorderProperty, value); }
    public NumericEntryUpDownPlacementMode UpDownPlacementMode { get => (NumericEntryUpDownPlacementMode)GetValue(UpDownPlacementModeProperty); set => SetValue(UpDownPlacementModeProperty, value); }
    public Color UpDownButtonColor { get => (Color)GetValue(UpDownButtonColorProperty); set => SetValue(UpDownButtonColorProperty, value); }
    public Color ClearButtonColor { get => (Color)GetValue(ClearButtonColorProperty); set => SetValue(ClearButtonColorProperty, value); }
    public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
    public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
    public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }

    double? Clamp(double? value) => value.HasValue ? Math.Min(Math.Max(value.Value, Minimum), Maximum) : null;

    void OnValueChanged(double? oldValue, double? newValue)
    {
        // Text being typed that already means this value is left alone (e.g. "1." while typing "1.5").
        if (Parse(entry.Text) != newValue)
            ShowValue();
        ValueChanged?.Invoke(this, new NumericEntryValueChangedEventArgs(oldValue, newValue));
    }

    void ReadText()
    {
        if (showing)
            return;
        if (string.IsNullOrWhiteSpace(entry.Text))
            Value = null;
        else if (Parse(entry.Text) is double number)
            Value = number;
    }

    void ShowValue()
    {
        var text = Value?.ToString(CustomFormat, CultureInfo.CurrentCulture) ?? string.Empty;
        showing = true;
        entry.Text = text;
        showing = false;
    }

    static double? Parse(string text) =>
        double.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out var number) ? number : null;
}
