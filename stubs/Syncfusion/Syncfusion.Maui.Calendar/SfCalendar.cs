// Stand-in for Syncfusion.Maui.Calendar's SfCalendar: holds the selected date; a new SelectedDate (a date picked, or
// set by code) raises SelectionChanged. The other properties only affect drawing.
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace Syncfusion.Maui.Calendar;

public enum CalendarSelectionMode { Single }

public class CalendarSelectionChangedEventArgs : EventArgs
{
}

public class SfCalendar : View
{
    public static readonly BindableProperty SelectedDateProperty = BindableProperty.Create(nameof(SelectedDate), typeof(DateTime?), typeof(SfCalendar), null, BindingMode.TwoWay, propertyChanged: OnSelectedDateChanged);

    public event EventHandler<CalendarSelectionChangedEventArgs> SelectionChanged;

    public DateTime? SelectedDate { get => (DateTime?)GetValue(SelectedDateProperty); set => SetValue(SelectedDateProperty, value); }
    public CalendarSelectionMode SelectionMode { get; set; }
    public CornerRadius CornerRadius { get; set; }
    public Brush SelectionBackground { get; set; }
    public Brush TodayHighlightBrush { get; set; }

    static void OnSelectedDateChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var calendar = (SfCalendar)bindable;
        calendar.SelectionChanged?.Invoke(calendar, new CalendarSelectionChangedEventArgs());
    }
}
