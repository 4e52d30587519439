// Stand-in for Syncfusion.Maui.Calendar's SfCalendar: holds the selected date; a new SelectedDate (a date picked, or
// set by code) raises SelectionChanged. The other properties only affect drawing.
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace Syncfusion.Maui.Calendar;

public enum CalendarSelectionMode { Single, Multiple, Range, MultiRange }

public class CalendarSelectionChangedEventArgs : EventArgs
{
    public object NewValue { get; init; }
    public object OldValue { get; init; }
}

public class SfCalendar : View
{
    public static readonly BindableProperty SelectedDateProperty = BindableProperty.Create(nameof(SelectedDate), typeof(DateTime?), typeof(SfCalendar), null, BindingMode.TwoWay, propertyChanged: OnSelectedDateChanged);
    public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(CalendarSelectionMode), typeof(SfCalendar), CalendarSelectionMode.Single);
    public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(CornerRadius), typeof(SfCalendar), new CornerRadius(0));
    public static readonly BindableProperty SelectionBackgroundProperty = BindableProperty.Create(nameof(SelectionBackground), typeof(Brush), typeof(SfCalendar));
    public static readonly BindableProperty TodayHighlightBrushProperty = BindableProperty.Create(nameof(TodayHighlightBrush), typeof(Brush), typeof(SfCalendar));

    public event EventHandler<CalendarSelectionChangedEventArgs> SelectionChanged;

    public DateTime? SelectedDate { get => (DateTime?)GetValue(SelectedDateProperty); set => SetValue(SelectedDateProperty, value); }
    public CalendarSelectionMode SelectionMode { get => (CalendarSelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
    public CornerRadius CornerRadius { get => (CornerRadius)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
    public Brush SelectionBackground { get => (Brush)GetValue(SelectionBackgroundProperty); set => SetValue(SelectionBackgroundProperty, value); }
    public Brush TodayHighlightBrush { get => (Brush)GetValue(TodayHighlightBrushProperty); set => SetValue(TodayHighlightBrushProperty, value); }

    static void OnSelectedDateChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var calendar = (SfCalendar)bindable;
        calendar.SelectionChanged?.Invoke(calendar, new CalendarSelectionChangedEventArgs { NewValue = newValue, OldValue = oldValue });
    }
}
