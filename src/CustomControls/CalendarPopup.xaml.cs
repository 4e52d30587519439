/*
 * Shows a calendar popup seeded with a given date and passes the chosen date to SelectedDateEvent
 * subscribers only when OK is pressed, while Cancel closes without raising it. The constructor and
 * each selection change apply the same test to enable the OK button and grey out its text.
 */
using Syncfusion.Maui.Calendar;

namespace TalviBex.CustomControls;

public partial class CalendarPopup : CommunityToolkit.Maui.Views.Popup
{
    #region -------------- Events -----------------
    /// <summary>
    /// Raised with the calendar's current SelectedDate, which may be null, just before the popup
    /// closes through OK.
    /// </summary>
    public event SelectedDate? SelectedDateEvent;
    public delegate void SelectedDate(DateTime? date);
    #endregion

    #region -------------- Constructor Methods -------------
    public CalendarPopup(DateTime? dateTime)
    {
        InitializeComponent();

        #region Calendar configuration
        calendar.SelectedDate = dateTime;
        calendar.SelectionBackground = Model.Constants.Colors.AppThemeColor;
        calendar.TodayHighlightBrush = Model.Constants.Colors.AppThemeColor;

        // With a null date the lifted comparison null != MinValue is true, so OK stays enabled
        // even without a selection.
        ok_Button.IsEnabled = calendar.SelectedDate != DateTime.MinValue;
        ok_Button.TextColor = (calendar.SelectedDate != DateTime.MinValue) ? Colors.Black : Colors.LightGray;
        #endregion
    }
    #endregion
    #region -------------- Methods -----------------
    #region Cancel_Clicked
    private void Cancel_Clicked(object sender, EventArgs e)
    {
        Close();
    }
    #endregion
    #region OK_Clicked
    private void OK_Clicked(object sender, EventArgs e)
    {
        SelectedDateEvent?.Invoke(calendar.SelectedDate);
        this.Close();
    }
    #endregion

    #region calendar_SelectionChanged
    private void calendar_SelectionChanged(object sender, CalendarSelectionChangedEventArgs e)
    {
        ok_Button.IsEnabled = calendar.SelectedDate != DateTime.MinValue;
        ok_Button.TextColor = (calendar.SelectedDate != DateTime.MinValue) ? Colors.Black : Colors.LightGray;
    }
    #endregion
    #endregion
}
