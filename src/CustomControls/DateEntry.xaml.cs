/*
 * A date input control that pairs a masked entry with a calendar popup and exposes a two-way
 * bindable Date string in MM/dd/yyyy form. Every write to Date runs through OnDatePropertyChanged,
 * which turns the empty-mask prompt into an empty string. The icon button parses the current Date
 * into a starting day for CalendarPopup, and the popup's SelectedDateEvent writes the chosen day
 * back into Date. The placeholder, font, icon and command properties are not read in this
 * code-behind.
 */
using CommunityToolkit.Maui.Views;
using TalviBex.Utils;
using Syncfusion.Maui.Inputs;

namespace TalviBex.CustomControls;

public partial class DateEntry : ContentView
{
    /// <summary>
    /// Two-way by default, so a bound view model receives dates that are typed or picked inside the
    /// control.
    /// </summary>
    public static readonly BindableProperty DateProperty = BindableProperty.Create(
            propertyName: nameof(Date),
            returnType: typeof(string),
            declaringType: typeof(DateEntry),
            defaultValue: string.Empty,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnDatePropertyChanged
        );

    public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(
            propertyName: nameof(Placeholder),
            returnType: typeof(string),
            declaringType: typeof(DateEntry),
            defaultValue: null
        );

    public static readonly BindableProperty IconColorProperty = BindableProperty.Create(
            propertyName: nameof(IconColor),
            returnType: typeof(Color),
            declaringType: typeof(DateEntry),
            defaultValue: null
        );

    public static readonly BindableProperty IsHidePromptOnLeaveProperty = BindableProperty.Create(
            propertyName: nameof(IsHidePromptOnLeave),
            returnType: typeof(bool),
            declaringType: typeof(DateEntry),
            defaultValue: true
        );

    /// <summary>
    /// The default is chosen once, when the type is initialized: 16 on mobile and 20 otherwise.
    /// </summary>
    public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(
            propertyName: nameof(FontSize),
            returnType: typeof(double),
            declaringType: typeof(DateEntry),
            defaultValue: DeviceHelper.IsMobile ? 16d : 20d
        );

    public static readonly BindableProperty ReturnCommandProperty = BindableProperty.Create(
            propertyName: nameof(ReturnCommand),
            returnType: typeof(System.Windows.Input.ICommand),
            declaringType: typeof(DateEntry),
            defaultValue: null
        );

    public DateEntry()
    {
        // Gives the icon the app theme colour as a starting value that a caller can still
        // override.
        IconColor = Model.Constants.Colors.AppThemeColor;
        InitializeComponent();
    }

    public event EventHandler<TextChangedEventArgs> DateChanged;
    public event EventHandler<FocusEventArgs> Focused;

    public string Date
    {
        get { return (string)GetValue(DateProperty); }
        set { SetValue(DateProperty, value); }
    }

    public string Placeholder
    {
        get { return (string)GetValue(PlaceholderProperty); }
        set { SetValue(PlaceholderProperty, value); }
    }

    public bool IsHidePromptOnLeave
    {
        get { return (bool)GetValue(IsHidePromptOnLeaveProperty); }
        set { SetValue(IsHidePromptOnLeaveProperty, value); }
    }

    public double FontSize
    {
        get { return (double)GetValue(FontSizeProperty); }
        set { SetValue(FontSizeProperty, value); }
    }

    public Color IconColor
    {
        get { return (Color)GetValue(IconColorProperty); }
        set { SetValue(IconColorProperty, value); }
    }

    public System.Windows.Input.ICommand ReturnCommand
    {
        get { return (System.Windows.Input.ICommand)GetValue(ReturnCommandProperty); }
        set { SetValue(ReturnCommandProperty, value); }
    }

    /// <summary>
    /// Every Date change passes through SetDate so the empty-mask prompt is never kept as a
    /// value.
    /// </summary>
    private static void OnDatePropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
    {
        var entry = (DateEntry)bindable;
        entry.SetDate((string)newvalue);
    }
    private void SetDate(string text)
    {
        // This writes Date again from inside its own change callback. For the prompt it triggers
        // one more change, to an empty string, which passes through unchanged and ends the cycle.
        // For any other text the value is equal, so no further change is raised.
        Date = text == "__/__/____" ? string.Empty : text;
    }

    private void UpdateText()
    {
        // Copies only from Date into the masked entry's Value and never in the other direction.
        masked_entry.Value = Date;
    }

    private void CurrentEntry_Unfocused(object sender, FocusEventArgs e)
    {
    }

    public void CurrentFocus()
    {
        // Lets outside code move keyboard focus into the masked entry.
        masked_entry.Focus();
    }

    private async void btn_icon_Clicked(object sender, EventArgs e)
    {
        // If Date is empty or doesn't match MM/dd/yyyy, the parse fails and result stays
        // DateTime.MinValue. The popup then opens on that value, because the return value is
        // ignored.
        DateTime.TryParseExact(Date, "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime result);

        var popup_calendar = new CalendarPopup(result);
        popup_calendar.SelectedDateEvent += OnDateChanged;
        // The popup is shown over the app's main page, and the handler waits until it is
        // dismissed.
        await Application.Current.MainPage.ShowPopupAsync(popup_calendar);
    }

    private void OnDateChanged(DateTime? _date)
    {
        // A null selection clears the field. Otherwise the date is written as month 3, day 5
        // giving "03/05/" plus the four-digit year, which is the same pattern the parser in
        // btn_icon_Clicked expects.
        Date = _date == null ? "" : _date.Value.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.GetCultureInfo("en-US"));
    }

    private void masked_entry_Focused(object sender, FocusEventArgs e)
    {
        masked_entry.Focus();
    }

    private async void masked_entry_Unfocused(object sender, FocusEventArgs e)
    {
    }

    private void masked_entry_HandlerChanged(object sender, EventArgs e)
    {

    }
}
