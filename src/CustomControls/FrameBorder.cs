using Microsoft.Maui.Controls.Shapes;
using Color = Microsoft.Maui.Graphics.Color;

namespace TalviBex.CustomControls;

/// <summary>
///     Custom control that combines ContentView with either a Border or Frame to show a shadow or not.
///     NOTE: While Border is suggested for MAUI 8 or higher, is not suggested before, for that reason InnerContent
///     is a BindableProperty, a BindableProperty must be placed InSIDE the Content and Control being used for THE wrapping (
///     Border or Frame)
/// </summary>
public class FrameBorder : ContentView
{
    /// <summary>
    ///     Bindable property to indicate the Visual Content inside the wrapper (Border or Frame)
    /// </summary>
    public static readonly BindableProperty InnerContentProperty = BindableProperty.Create(nameof(InnerContent),
        typeof(ContentView), typeof(FrameBorder), null, BindingMode.TwoWay,
        propertyChanged: OnInnerContentPropertyChanged);

    /// <summary>
    ///     Bindable Property to indicate if the shadow is shown
    /// </summary>
    public static readonly BindableProperty HasShadowProperty = BindableProperty.Create(nameof(HasShadow),
        typeof(bool), typeof(FrameBorder), null, BindingMode.OneWay, propertyChanged: OnHasShadowPropertyChanged);

    /// <summary>
    /// Always a Border, since the constructor never builds a Frame, so the Frame branches in the
    /// callbacks are not reached.
    /// </summary>
    private readonly Microsoft.Maui.Controls.View container;

    public FrameBorder()
    {
        // Rounded 5-unit corners with a 1-unit stroke; the shadow and content are attached later
        // by the property callbacks.
        container = new Border
        {
            StrokeThickness = 1,
            StrokeShape = new RoundRectangle { CornerRadius = 5 }
        };

        Content = container;
    }

    /// <summary>
    ///     Indicates what is the InnerContent that will be shown inside the wrapper (Border or Frame)
    /// </summary>
    public ContentView InnerContent
    {
        get => (ContentView)GetValue(InnerContentProperty);
        set => SetValue(InnerContentProperty, value);
    }

    /// <summary>
    ///     Do the Wrapper shows a shadow or not
    /// </summary>
    public bool HasShadow
    {
        get => (bool)GetValue(HasShadowProperty);
        set => SetValue(HasShadowProperty, value);
    }

    private static void OnHasShadowPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var thisControl = (FrameBorder)bindable;
        var hasShadow = (bool)newValue;
        // The shadow is set only when HasShadow changes, so a control that never sets it keeps the
        // Border without a shadow.
        if (thisControl.container is Frame frame)
        {
            frame.HasShadow = hasShadow;
        }
        else if (thisControl.container is Border border)
        {
            // The shadow falls down and to the left (offset -20, 20), with a wide 60-unit blur at
            // 80% opacity; false removes it by setting null.
            border.Shadow = hasShadow
                ? new Shadow
                {
                    Brush = Brush.Black,
                    Offset = new Point(-20, 20),
                    Radius = 60,
                    Opacity = 0.8f
                }
                : null;
        }
    }

    private static void OnInnerContentPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var thisControl = (FrameBorder)bindable;
        // Accepts any View although the property is typed ContentView; a null value empties the
        // wrapper.
        var innerContent = (Microsoft.Maui.Controls.View)newValue;
        if (thisControl.container is Frame frame)
        {
            frame.Content = innerContent;
        }
        else if (thisControl.container is Border border)
        {
            border.Content = innerContent;
        }
    }
}
