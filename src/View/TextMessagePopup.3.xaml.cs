using TalviBex.CustomControls;

namespace TalviBex.View;

public partial class TextMessagePopup : ContentPage
{
    /// <summary>
    /// Card layout: the body sits above a footer holding the date and status.
    /// </summary>
    private static ViewCell LoadMessageTemplate()
    {
        var bodyLabel = new MyLabel { FontSize = 14d };
        // Paths resolve against each message at runtime, so renaming these properties leaves
        // values unset without an error.
        bodyLabel.SetBinding(Label.TextColorProperty, "GetTextColor");
        bodyLabel.SetBinding(Label.TextProperty, "Body");

        var dateSentLabel = new MyLabel
        {
            FontSize = 10d,
            HorizontalOptions = LayoutOptions.StartAndExpand
        };
        dateSentLabel.SetBinding(Label.TextColorProperty, "GetTextColor");
        dateSentLabel.SetBinding(Label.TextProperty, "DateSent");

        var statusLabel = new MyLabel
        {
            FontSize = 10d,
            HorizontalOptions = LayoutOptions.EndAndExpand
        };
        statusLabel.SetBinding(Label.TextColorProperty, "GetTextColor");
        statusLabel.SetBinding(Label.TextProperty, "Status");

        // Start and end expansion push the date and status to opposite sides.
        var footer = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
            HorizontalOptions = LayoutOptions.FillAndExpand
        };
        footer.Children.Add(dateSentLabel);
        footer.Children.Add(statusLabel);

        var content = new StackLayout();
        content.Children.Add(bodyLabel);
        content.Children.Add(footer);

        var frame = new Frame
        {
            HasShadow = true,
            Content = content
        };
        // Each message sets its own card margin and background.
        frame.SetBinding(Microsoft.Maui.Controls.View.MarginProperty, "GetMargins");
        frame.SetBinding(VisualElement.BackgroundColorProperty, "GetTextBackground");

        return new ViewCell { View = frame };
    }
}
