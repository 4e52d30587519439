using TalviBex.Utils;
using Color = Microsoft.Maui.Graphics.Color;
using Colors = TalviBex.Model.Constants.Colors;

namespace TalviBex.CustomControls;

/// <summary>
///     Class to customize Buttons beared on a Project
/// </summary>
public class MyButton : Button
{
    /// <summary>
    ///     Default constructor for customization
    /// </summary>
    public MyButton()
    {
        Background = Colors.AppThemeColor;
        CornerRadius = 5;
        FontSize = 15;
        // iOS gets wider padding (20 horizontal, 10 vertical) than other platforms (5 and 2).
        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            Padding = new Thickness(20, 10, 20, 10);
        }
        else
        {
            Padding = new Thickness(5, 2, 5, 2);
        }

        TextColor = Microsoft.Maui.Graphics.Colors.White;
        Margin = 5;
        FontAttributes = FontAttributes.Bold;
    }

    /// <summary>
    ///     Bindable Property to show the Button as Disabled when IsEnabled property is FALSE
    /// </summary>
    public static readonly BindableProperty ShowAsDisabledProperty =
        BindableProperty.Create(nameof(ShowAsDisabled), typeof(bool), typeof(MyButton), false);

    /// <summary>
    ///     Indicates if Button should look as Disabled (if it is)
    /// </summary>
    public bool ShowAsDisabled
    {
        get => (bool)GetValue(ShowAsDisabledProperty);
        set => SetValue(ShowAsDisabledProperty, value);
    }

    /// <summary>
    /// The disabled look is applied only when the handler changes, so changing IsEnabled or
    /// ShowAsDisabled later does not restyle the button.
    /// </summary>
    protected override void OnHandlerChanged()
    {
        base.OnHandlerChanged();
        // When ShowAsDisabled is false, the colours set in the constructor are left as they are.
        if (ShowAsDisabled)
        {
            if (IsEnabled)
            {
                TextColor = Microsoft.Maui.Graphics.Colors.White;
                Background = Colors.AppThemeColor;
            }
            else
            {
                // Disabled state keeps the theme hue, with white text at about half alpha and the
                // background at 60% opacity.
                TextColor = Color.FromArgb("#88FFFFFF");
                Background = Color.FromRgba(Colors.AppThemeColor.Red, Colors.AppThemeColor.Green,
                    Colors.AppThemeColor.Blue, 0.6f);
            }
        }
    }
}
