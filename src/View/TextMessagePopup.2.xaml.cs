using TalviBex.CustomControls;

namespace TalviBex.View;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class TextMessagePopup : ContentPage
{
	public TextMessagePopup()
	{
		InitializeComponent();
    }

	/// <summary>
	/// Builds one message card. Every binding path is a string resolved against the message item
	/// the cell is bound to, so a renamed property leaves that value blank instead of failing at
	/// build time.
	/// </summary>
	private static ViewCell CreateMessageCell()
	{
		var frame = new Frame { HasShadow = true };
		frame.SetBinding(Frame.MarginProperty, "GetMargins");
		frame.SetBinding(Frame.BackgroundColorProperty, "GetTextBackground");

		var bodyLabel = new MyLabel { FontSize = 14 };
		bodyLabel.SetBinding(Label.TextColorProperty, "GetTextColor");
		bodyLabel.SetBinding(Label.TextProperty, "Body");

		var content = new StackLayout();
		content.Children.Add(bodyLabel);

		var detailsRow = new StackLayout
		{
			Orientation = StackOrientation.Horizontal,
			HorizontalOptions = LayoutOptions.FillAndExpand
		};

		// StartAndExpand here and EndAndExpand on the status label push the date to the left edge
		// and the status to the right.
		var dateLabel = new MyLabel
		{
			FontSize = 10,
			HorizontalOptions = LayoutOptions.StartAndExpand
		};
		dateLabel.SetBinding(Label.TextColorProperty, "GetTextColor");
		dateLabel.SetBinding(Label.TextProperty, "DateSent");
		detailsRow.Children.Add(dateLabel);

		var statusLabel = new MyLabel
		{
			FontSize = 10,
			HorizontalOptions = LayoutOptions.EndAndExpand
		};
		statusLabel.SetBinding(Label.TextColorProperty, "GetTextColor");
		statusLabel.SetBinding(Label.TextProperty, "Status");
		detailsRow.Children.Add(statusLabel);

		content.Children.Add(detailsRow);
		frame.Content = content;

		return new ViewCell { View = frame };
	}
}
